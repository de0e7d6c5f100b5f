/*
 * Lets a signed-in user pick or type the Windows account to sign in to, using candidates from an
 * SSO response. A host calls SetUserInfo before the page loads. Page_Loaded then runs
 * InitAccountData, which filters organization accounts (and personal ones when enabled) against
 * the configured Windows id, sorts them and picks one of three layouts: a combo box of accounts, a
 * name/password entry form, or an error state with only Cancel. Selection and input handlers keep
 * the OK button state and the "sign in to" domain text current. GetAccountInfo turns the visible
 * choice into a cloned or new account carrying username and password, and the host hears of OK and
 * Cancel through OnOkEvent and OnCancelEvent. Unloading clears the per-session fields, so
 * SetUserInfo must be called again before each showing.
 */
using PwdMgrAuthenticator.Data;
using PwdMgrCsCore.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WrapForCS;

namespace PwdMgrAuthenticator.Pages
{
    /// <summary>
    /// WinUserPage.xaml の相互作用ロジック
    /// </summary>
    public partial class WinUserPage : Page
    {
        /// <summary>
        /// Backs the combo box items; InitAccountData empties and refills it on each load, and
        /// GetAccountInfo searches it by username. Replacing the list through the setter would not
        /// rebind the combo box, which keeps the instance bound in the constructor.
        /// </summary>
        public List<DesktopSsoAuthResponse.DesktopAccount> WinUserNames { get; set; }

        /// <summary>
        /// Set by SetUserInfo and cleared by Clear; InitAccountData treats null as an unregistered
        /// user and shows the error layout.
        /// </summary>
        private DesktopSsoAuthResponse? userInfo;
        /// <summary>
        /// Account chosen in the combo box, or the exact match found at load. GetAccountInfo clones
        /// it, and in the combo layout returns null while this is null.
        /// </summary>
        private DesktopSsoAuthResponse.DesktopAccount? selectedUserInfo;
        /// <summary>
        /// Copied from the response's user_info. When false, personal accounts are not listed, and
        /// an empty list becomes an error instead of the entry form.
        /// </summary>
        private bool enablePsersonalSso;
        /// <summary>
        /// Stamped onto every account GetAccountInfo returns.
        /// </summary>
        private bool isOfflineLogin;
        /// <summary>
        /// Domain added to names given without one. It comes from the configured id or, failing
        /// that, from the native default login domain.
        /// </summary>
        private string defaultSignInDomain;
        /// <summary>
        /// Chooses the form BindDomain builds; it is true only when the configured id was in
        /// name@domain form. Only Clear resets it; InitSignInDomain does not.
        /// </summary>
        private bool defaultDomainIsUPN;

        public delegate void OkEventHandler(object? sender, RoutedEventArgs e);
        public delegate void CancelEventHandler(object? sender, RoutedEventArgs e);

        /// <summary>
        /// Raised by OnClickOkButton, including the auto-login path in InitAccountData, which
        /// passes a null sender and null arguments, so handlers must accept nulls.
        /// </summary>
        public event OkEventHandler? OnOkEvent;
        public event CancelEventHandler? OnCancelEvent;

        /// <summary>
        /// Usernames longer than this many characters get a tooltip in the combo box; a name of
        /// exactly 20 characters gets none.
        /// </summary>
        private int SHOW_COMBO_TIP_NAME_SIZE = 20;

        /// <summary>
        /// Binds the list before Clear so the combo box always points at WinUserNames; the accounts
        /// themselves are loaded later on Loaded, not here.
        /// </summary>
        public WinUserPage()
        {
            WinUserNames = new List<DesktopSsoAuthResponse.DesktopAccount>();

            InitializeComponent();

            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;

            WinUserNameComboBox.ItemsSource = WinUserNames;
            Clear();
        }

        private void Page_Loaded(object? sender, RoutedEventArgs e)
        {
            // Drops any tooltip left from an earlier showing before the list is rebuilt.
            SetComboBoxTip(null);

            // Needs SetUserInfo to have been called since the last Clear, otherwise the error
            // layout is shown.
            InitAccountData();
        }

        private void Page_Unloaded(object? sender, RoutedEventArgs e)
        {
            // Wipes the response and selection, so a page shown again without a new SetUserInfo
            // ends in the error layout.
            Clear();
        }

        public void Init()
        {
            Clear();
        }

        /// <summary>
        /// Must come after Init or Clear and before the page loads, since Clear wipes these three
        /// fields and InitAccountData reads them on Loaded. The response's userDataObj and
        /// user_info are read without null checks.
        /// </summary>
        public void SetUserInfo(DesktopSsoAuthResponse response, bool offlineLigin)
        {
            userInfo = response;
            enablePsersonalSso = response.userDataObj.user_info.enable_personal_sso;
            isOfflineLogin = offlineLigin;
        }

        /// <summary>
        /// Resets text boxes and per-session fields but leaves WinUserNames and control visibility
        /// alone; InitAccountData rebuilds both on the next load.
        /// </summary>
        public void Clear()
        {
            SelectedUsername.Text = string.Empty;
            WinSignInTo.Text = string.Empty;

            WinUserName.Text = string.Empty;
            WinUserPassword.Password = string.Empty;

            userInfo = null;
            selectedUserInfo = null;

            StatusMessage.Text = string.Empty;
            enablePsersonalSso = false;
            isOfflineLogin = false;

            defaultSignInDomain = string.Empty;
            defaultDomainIsUPN = false;
        }

        /// <summary>
        /// Returns null when nothing usable is chosen: no combo selection in the combo layout, or
        /// an empty username in the entry layout.
        /// </summary>
        public DesktopSsoAuthResponse.DesktopAccount? GetAccountInfo()
        {
            Trace.WriteLine(@"Get Windows user");

            DesktopSsoAuthResponse.DesktopAccount? account = null;

            // Combo layout: the chosen account keeps its stored username, and gets a domain only
            // if it has none.
            if (WinUserNameComboBox.Visibility == Visibility.Visible)
            {
                if (selectedUserInfo == null)
                {
                    return null;
                }

                account = selectedUserInfo.Clone();
                account.isOfflineLogin = isOfflineLogin;

                // The password box is shown here only for an account flagged reset_password that
                // is not pwd_read_only (see SelectedUserInfo), so only then is the new password
                // attached and the account marked updated.
                if (WinUserPasswordEdit.Visibility == Visibility.Visible)
                {
                    account.isUpdated = true;
                    account.accountInfo.password.SetText(WinUserPassword.Password);
                }

                Trace.WriteLine(account.ToDebugString(), " ComboBox");

                if(HasDomain(account.accountInfo.username))
                {
                    return account;
                }
                else
                {
                    account.accountInfo.username = BindDomain(account.accountInfo.username);
                    return account;
                }
            }
            else
            {
                string username = string.Empty;
                // With the name box hidden, the configured Windows id shown in SelectedUsername is
                // used, paired with a password. The account picked in the combo box is reused only
                // when it is that id's account, so a fuzzy match is never renamed to it.
                if (WinUserNameEdit.Visibility == Visibility.Collapsed)
                {
                    username = SelectedUsername.Text;
                    Trace.WriteLine(username, " Selected username");

                    if (selectedUserInfo != null && OsAccountData.IsMatchAccount(username, selectedUserInfo.accountInfo, true))
                    {
                        account = selectedUserInfo.Clone();
                    }
                }
                else
                {
                    // A typed name without \ or @ gets the default domain through BindDomain; a
                    // name holding either is kept as typed.
                    username = HasDomain(WinUserName.Text) ? WinUserName.Text : BindDomain(WinUserName.Text);
                    Trace.WriteLine(username, " Input username");
                }
                if (string.IsNullOrEmpty(username))
                {
                    return null;
                }

                if (account == null)
                {
                    foreach (DesktopSsoAuthResponse.DesktopAccount item in WinUserNames)
                    {
                        if (string.Compare(item.accountInfo.username, username, true) == 0)
                        {
                            account = item.Clone();
                            break;
                        }
                    }
                }
                // No registered account matches, so a new personal account with a fresh UUID is
                // created.
                if (account == null)
                {
                    account = new DesktopSsoAuthResponse.DesktopAccount();
                    account.isPsersonal = true;
                    account.accountInfo = new OsAccountData.AccountInfo();
                    account.accountInfo.CreateNewUUID();

                    Trace.WriteLine(account.ToDebugString(), "  Create user");
                }
                else
                {
                    Trace.WriteLine(account.ToDebugString(), "  Edit user");
                }

                // In this branch the password always comes from the password box and the account
                // is always marked updated, whether it was found or created.
                account.isUpdated = true;
                account.isOfflineLogin = isOfflineLogin;

                account.accountInfo.username = username;
                account.accountInfo.password.SetText(WinUserPassword.Password);

                return account;
            }
        }

        /// <summary>
        /// True when the id has a domain part in either DOMAIN\name or name@domain form; null or
        /// empty gives false.
        /// </summary>
        private bool HasDomain(string winid)
        {
            if(string.IsNullOrEmpty(winid))
            {
                return false;
            }
            else if(winid.Contains(@"\") || winid.Contains("@"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private string GetDomain(string winid)
        {
            if (string.IsNullOrEmpty(winid))
            {
                return defaultSignInDomain;
            }
            else if (winid.Contains(@"\"))
            {
                string[] id = winid.Split(@"\", 2, StringSplitOptions.None);
                if (id.Length < 1)
                {
                    return string.Empty;
                }
                return id[0];

            }
            else if (winid.Contains("@"))
            {
                string[] id = winid.Split("@", 2, StringSplitOptions.None);
                if (id.Length < 2)
                {
                    return string.Empty;
                }
                return id[1];

            }
            else
            {
                return defaultSignInDomain;
            }
        }
        /// <summary>
        /// The backslash is checked first, so an id holding both separators counts as DOMAIN\name,
        /// in line with GetDomain.
        /// </summary>
        private bool IsUPN(string winid)
        {
            if (string.IsNullOrEmpty(winid))
            {
                return false;
            }
            else if (winid.Contains(@"\"))
            {
                return false;
            }
            else if (winid.Contains("@"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the "sign in to" line from the current name. When a configured id with a domain
        /// is shown, InitSignInDomain has already written its domain, so the line is left alone.
        /// </summary>
        private void SetSignInTo()
        {
            if (SelectedUsername.Visibility == Visibility.Visible && HasDomain(SelectedUsername.Text))
            {
                return;
            }
            else if (WinUserNameComboBox.Visibility == Visibility.Visible)
            {
                // Expects an item to be selected, since the cast result is used directly.
                var account = (DesktopSsoAuthResponse.DesktopAccount)WinUserNameComboBox.SelectedItem;
                WinSignInTo.Text = $"{PwdMgrAuthenticator.Properties.Resources.RcStrWinSignInTo}{GetDomain(account.accountInfo.username)}";
            }
            else
            {
                // An empty or bare typed name shows the default domain.
                WinSignInTo.Text = $"{PwdMgrAuthenticator.Properties.Resources.RcStrWinSignInTo}{GetDomain(WinUserName.Text)}";
            }
        }

        /// <summary>
        /// Builds WinUserNames from the response and picks the layout. The catch at the end turns
        /// any exception into the error layout, including the two thrown here for an unregistered
        /// user.
        /// </summary>
        private void InitAccountData()
        {
            Trace.WriteLine(@"Windows account selection UI");

            WinUserNames.Clear();
            try
            {
                if (userInfo == null)
                {
                    Trace.WriteLine("The userInfo object is empty");
                    throw new Exception(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgLogginUserNotRegistered);
                }

                var settings = SettingsCtrl.GetInstance();
                Trace.WriteLine(settings.WinUserId, " Selected Windows username");

                // 似ているIDを検索できるようにするために、Windows用に変換しておく。
                string selectedWinId = OsAccountData.ConvertLocalUsername(settings.WinUserId);
                // Parts of the converted id, used for the fuzzy comparisons below.
                OsAccountData.AccountInfo.WinUserNameParams winUsername = OsAccountData.AccountInfo.SplitWinUserName(selectedWinId);

                InitSignInDomain(selectedWinId);

                // Stays 0 unless an exact match is found, and is then looked up again after
                // sorting.
                int selectedIndex = 0;
                // A local that shadows the field. It stays empty unless an exact match is found,
                // and the IsEmpty checks keep only the first exact match.
                var selectedUserInfo = new DesktopSsoAuthResponse.DesktopAccount();
                // Organization accounts are added whatever their enabled flag, which is only
                // logged here; the personal accounts below are filtered on it.
                foreach (var item in userInfo.userDataObj.os_sso_data.accounts)
                {
                    Trace.WriteLine(item.ToDebugString(), "  Registerd");
                    Trace.WriteLine(item.enabled, " Is enabled");

                    // With no configured id every account is listed; otherwise only exact or fuzzy
                    // matches of that id are.
                    if(!string.IsNullOrEmpty(selectedWinId))
                    {
                        bool exactlyMatch = false;
                        if (selectedUserInfo.IsEmpty() && OsAccountData.IsMatchAccount(selectedWinId, item, true))
                        {
                            selectedUserInfo.accountInfo = item;
                            exactlyMatch = true;
                            // Records the position before the Add below, so it points at the item
                            // about to be appended; it is looked up again after the sort.
                            selectedIndex = WinUserNames.Count;

                            Trace.WriteLine(item.username, "   Exactly match");
                        }

                        // Here exactlyMatch only means the account is kept. A fuzzy hit stays in
                        // the list but does not become the selected account.
                        if (!exactlyMatch && OsAccountData.IsFuzzyMutchAccount(winUsername, item))
                        {
                            exactlyMatch = true;
                        }

                        if (!exactlyMatch)
                        {
                            continue;
                        }
                    }

                    // A new wrapper per item. This local is separate from the userInfo field,
                    // which still holds the response.
                    var userInfo = new DesktopSsoAuthResponse.DesktopAccount();
                    userInfo.accountInfo = item;
                    WinUserNames.Add(userInfo);
                }

                // Personal accounts are considered only when personal SSO is enabled, and each one
                // listed is marked isPsersonal.
                if (enablePsersonalSso)
                {
                    foreach (var item in userInfo.userDataObj.os_sso_personal_data.accounts)
                    {
                        Trace.WriteLine(item.ToDebugString(), "  Registerd (personal)");
                        Trace.WriteLine(item.enabled, " Is enabled");

                        if (item.enabled)
                        {
                            if (!string.IsNullOrEmpty(selectedWinId))
                            {
                                bool exactlyMatch = false;
                                // An exact organization match found earlier wins, since
                                // selectedUserInfo is then no longer empty.
                                if (selectedUserInfo.IsEmpty() && OsAccountData.IsMatchAccount(selectedWinId, item, true))
                                {
                                    selectedUserInfo.accountInfo = item;
                                    selectedUserInfo.isPsersonal = true;

                                    exactlyMatch = true;
                                    selectedIndex = WinUserNames.Count;

                                    Trace.WriteLine(item.username, "   Exactly match");
                                }

                                if (!exactlyMatch && OsAccountData.IsFuzzyMutchAccount(winUsername, item))
                                {
                                    exactlyMatch = true;
                                }

                                if (!exactlyMatch)
                                {
                                    continue;
                                }
                            }

                            var userInfo = new DesktopSsoAuthResponse.DesktopAccount();
                            userInfo.accountInfo = item;
                            userInfo.isPsersonal = true;

                            WinUserNames.Add(userInfo);
                        }
                    }
                }

                // The sort reorders entries after their positions were recorded, which is why the
                // exact match is searched for again below.
                WinUserNames.Sort((DesktopSsoAuthResponse.DesktopAccount x, DesktopSsoAuthResponse.DesktopAccount y) =>
                {
                    return x.CompareTo(y);
                });
                if (!selectedUserInfo.IsEmpty())
                {
                    // Finds the list wrapper holding the matched accountInfo; that wrapper is a
                    // different object from the local selectedUserInfo.
                    selectedIndex = WinUserNames.FindIndex(x => x.accountInfo == selectedUserInfo.accountInfo);
                }

                if (DebugCtrl.OutputDebugLog)
                {
                    Trace.WriteLine(WinUserNames.Count, " Username Combobox count");
                    foreach (var item in WinUserNames)
                    {
                        Trace.WriteLine(item.Name, "  ");
                    }
                }

                // True only for an exact match with the configured id.
                bool combobox_side = !selectedUserInfo.IsEmpty();
                // A single candidate, or an exact match, goes straight to the combo layout with
                // that account chosen. The field is assigned after SelectedIndex so it ends up
                // holding this account.
                if (WinUserNames.Count == 1 || combobox_side)
                {
                    SetUISelectWinUsers();
                    WinUserNameComboBox.SelectedIndex = selectedIndex;
                    Trace.WriteLine(WinUserNames[selectedIndex].accountInfo.username, " Selected user");

                    if (combobox_side)
                    {
                        // The exact-match wrapper carries the isPsersonal flag set during
                        // matching.
                        this.selectedUserInfo = selectedUserInfo;
                    }
                    else
                    {
                        this.selectedUserInfo = WinUserNames[selectedIndex];
                    }

                    // EXACTLY_MATCH logs in automatically only after an exact match. FUZZY_MATCH
                    // also does so when a lone candidate was chosen. Accounts needing a password
                    // reset never auto-login, so the password box can be filled first.
                    if ((settings.AutoWinLogin == SettingsCtrl.Instance.AUTO_WIN_LOGIN_TYPE.EXACTLY_MATCH && combobox_side) ||
                        settings.AutoWinLogin == SettingsCtrl.Instance.AUTO_WIN_LOGIN_TYPE.FUZZY_MATCH)
                    {
                        if (!this.selectedUserInfo.accountInfo.reset_password)
                        {
                            Trace.WriteLine(this.selectedUserInfo.accountInfo.username, " Do auto login");

                            // Raises OnOkEvent with null arguments while the page is still
                            // loading, then skips the rest.
                            OnClickOkButton(null, null);
                            return;
                        }
                    }
                }
                else if (WinUserNames.Count == 0)
                {
                    // Nothing matched. Only personal SSO allows typing a new account; otherwise
                    // the user is told they are not registered.
                    Trace.WriteLine(" User not found in SSO data");

                    if(!enablePsersonalSso)
                    {
                        Trace.WriteLine("  Personal SSO is disabled. New accounts will not be allowed to login.");
                        throw new Exception(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgLogginUserNotRegistered);
                    }

                    SetUIInputWinUser();
                }
                else
                {
                    // Several fuzzy candidates and no exact match: selectedIndex is still 0, so
                    // the first sorted account is preselected.
                    SetUISelectWinUsers();
                    WinUserNameComboBox.SelectedIndex = selectedIndex;
                    Trace.WriteLine(WinUserNames[selectedIndex].accountInfo.username, " Selected user");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the messages thrown above, ends in the error layout
                // showing the exception message.
                Trace.WriteLine(ex.Message);
                SetUIInvalidWinUser(ex.Message);
            }
        }

        private void InitSignInDomain(string selectedWinId)
        {
            defaultSignInDomain = string.Empty;

            // A configured id is shown even without a domain. SetUISelectWinUsers,
            // SetUIInputWinUser and GetAccountInfo read this text to choose their behaviour.
            if (!String.IsNullOrEmpty(selectedWinId))
            {
                SelectedUsername.Text = selectedWinId;
                SelectedUsername.Visibility = Visibility.Visible;
                if (HasDomain(selectedWinId))
                {
                    defaultDomainIsUPN = IsUPN(selectedWinId);
                    defaultSignInDomain = GetDomain(selectedWinId);
                    WinSignInTo.Text = $"{PwdMgrAuthenticator.Properties.Resources.RcStrWinSignInTo}{defaultSignInDomain}";
                }
            }
            // No domain came from the id, so the native wrapper fills the builder with the default
            // login domain. defaultDomainIsUPN keeps its earlier value, which after Clear is
            // false.
            if (string.IsNullOrEmpty(defaultSignInDomain))
            {
                StringBuilder sb = new StringBuilder();
                WrapForCS.DesktopSsoCtrlWrap.GetDefaultLoginDomain(sb);
                defaultSignInDomain = sb.ToString();
            }

            Trace.WriteLine(defaultSignInDomain, " SignInDomain");

            Trace.WriteLine(defaultDomainIsUPN, " IsUPN");
        }
        private string BindDomain(string userid)
        {
            // domain\userid or userid@domain
            if(defaultDomainIsUPN)
            {
                return $"{userid}@{defaultSignInDomain}";
            }
            else
            {
                return $"{defaultSignInDomain}\\{userid}";
            }
        }

        /// <summary>
        /// Combo layout. The switch link reads as a password prompt when a configured id is shown,
        /// because OnChangeInputType then leads to the password-only form.
        /// </summary>
        private void SetUISelectWinUsers()
        {
            StatusMessage.Text = PwdMgrAuthenticator.Properties.Resources.RcStrMsgSelectWinUser;
            StatusMessage.Foreground = (Brush)FindResource("brWhite");

            WinUserNameComboBox.Visibility = Visibility.Visible;
            WinUserNameEdit.Visibility = Visibility.Collapsed;
            WinUserPasswordEdit.Visibility = Visibility.Collapsed;

            OkButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;

            ChangeSelectUserWithUsername.Visibility = Visibility.Collapsed;
            ChangeSelectUserWithPassword.Visibility = Visibility.Collapsed;
            if (!string.IsNullOrEmpty(SelectedUsername.Text))
            {
                ChangeOtherUser.Text = PwdMgrAuthenticator.Properties.Resources.RcStrInputPassword;
            }
            else
            {
                ChangeOtherUser.Text = PwdMgrAuthenticator.Properties.Resources.RcStrOtherUser;
            }
            ChangeOtherUser.Visibility = Visibility.Visible;

            OkButton.Focus();
        }

        /// <summary>
        /// Entry layout: with a configured id only the password is asked for, otherwise both name
        /// and password. The links back to the list appear only if WinUserNames has entries.
        /// </summary>
        private void SetUIInputWinUser()
        {
            bool isInputPassword = !string.IsNullOrEmpty(SelectedUsername.Text);

            StatusMessage.Text = PwdMgrAuthenticator.Properties.Resources.RcStrMsgInputWinUser;
            StatusMessage.Foreground = (Brush)FindResource("brWhite");

            WinUserNameComboBox.Visibility = Visibility.Collapsed;
            if (isInputPassword)
            {
                WinUserNameEdit.Visibility = Visibility.Collapsed;
                WinUserPassword.Focus();

                ChangeSelectUserWithUsername.Visibility = Visibility.Collapsed;
                ChangeSelectUserWithPassword.Visibility = WinUserNames.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                WinUserNameEdit.Visibility = Visibility.Visible;
                WinUserName.Focus();

                ChangeSelectUserWithUsername.Visibility = WinUserNames.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                ChangeSelectUserWithPassword.Visibility = Visibility.Collapsed;
            }

            WinUserPasswordEdit.Visibility = Visibility.Visible;

            OkButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;

            ChangeOtherUser.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Error layout: only Cancel remains, so the page cannot go on until it is loaded again
        /// with valid data.
        /// </summary>
        private void SetUIInvalidWinUser(string message)
        {
            StatusMessage.Text = message;
            StatusMessage.Foreground = (Brush)FindResource("brWarn");

            WinUserNameComboBox.Visibility = Visibility.Collapsed;
            WinUserNameEdit.Visibility = Visibility.Collapsed;
            WinUserPasswordEdit.Visibility = Visibility.Collapsed;

            OkButton.Visibility = Visibility.Collapsed;
            CancelButton.Visibility = Visibility.Visible;

            ChangeOtherUser.Visibility = Visibility.Collapsed;
            ChangeSelectUserWithUsername.Visibility = Visibility.Collapsed;
            ChangeSelectUserWithPassword.Visibility = Visibility.Collapsed;

            CancelButton.Focus();
        }

        /// <summary>
        /// In the combo layout, OK needs a password when the reset box is shown and a selection
        /// otherwise. In the entry layout it needs a typed name when the name box is shown. With
        /// only the password box shown, OK is enabled even with an empty password.
        /// </summary>
        private bool IsEnabledOkButton()
        {
            if (WinUserNameComboBox.Visibility == Visibility.Visible)
            {
                if (WinUserPasswordEdit.Visibility == Visibility.Visible)
                {
                    return WinUserPassword.Password.Length > 0;
                }
                else
                {
                    return WinUserNameComboBox.SelectedIndex >= 0;
                }
            }
            else
            {
                if (WinUserNameEdit.Visibility == Visibility.Visible)
                {
                    return WinUserName.Text.Length > 0; 
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Stores the choice and shows an emptied password box for an account flagged
        /// reset_password that is not pwd_read_only; GetAccountInfo relies on that visibility to
        /// attach the password.
        /// </summary>
        private void SelectedUserInfo(DesktopSsoAuthResponse.DesktopAccount? info)
        {
            selectedUserInfo = info;

            if (info != null &&
                !info.IsEmpty() && 
                info.accountInfo.reset_password && 
                !info.accountInfo.pwd_read_only)
            {
                WinUserPasswordEdit.Visibility = Visibility.Visible;

                WinUserPassword.Password = string.Empty;
                WinUserPassword.Focus();
            }
            else
            {
                WinUserPasswordEdit.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// For example, a 25-character username sets the tooltip to TipName, while a name of 20 or
        /// fewer characters, or none at all, clears it.
        /// </summary>
        private void SetComboBoxTip(DesktopSsoAuthResponse.DesktopAccount? selectedItem)
        {
            if(selectedItem == null ||
               string.IsNullOrEmpty(selectedItem.accountInfo.username) ||
               selectedItem.accountInfo.username.Length <= SHOW_COMBO_TIP_NAME_SIZE)
            {
                WinUserNameComboBox.ToolTip = null;
            }
            else
            {
                WinUserNameComboBox.ToolTip = selectedItem.TipName;
            }
        }
 
        /// <summary>
        /// The order matters: SelectedUserInfo may show the password box, and IsEnabledOkButton
        /// then reads that visibility.
        /// </summary>
        private void OnChangeWinUserNameCombobox(object? sender, SelectionChangedEventArgs? e)
        {
            var account = (DesktopSsoAuthResponse.DesktopAccount)WinUserNameComboBox.SelectedItem;
            SelectedUserInfo(account);
            SetComboBoxTip(account);

            OkButton.IsEnabled = IsEnabledOkButton();

            SetSignInTo();
        }

        /// <summary>
        /// Shared by the name and password inputs; it refreshes the OK state and the domain line as
        /// text changes.
        /// </summary>
        private void OnChangeInput(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = IsEnabledOkButton();

            SetSignInTo();
        }

        /// <summary>
        /// ChangeOtherUser is visible only in the combo layout, so its visibility tells which
        /// layout to switch away from.
        /// </summary>
        private void OnChangeInputType(object sender, RoutedEventArgs e)
        {
            if (ChangeOtherUser.Visibility == Visibility.Visible)
            {
                SetUIInputWinUser();
                OkButton.IsEnabled = IsEnabledOkButton();
                SetSignInTo();
            }
            else
            {
                SetUISelectWinUsers();
                WinUserNameComboBox.SelectedIndex = 0;
                // Called directly because assigning an index that is already 0 raises no selection
                // change, which would leave the selected account, tooltip, OK state and domain
                // text stale.
                OnChangeWinUserNameCombobox(null, null);
            }
        }

        /// <summary>
        /// e is null on auto-login; the ! only silences the nullable warning.
        /// </summary>
        private void OnClickOkButton(object? sender, RoutedEventArgs? e)
        {
            if (OnOkEvent == null)
            {
                return;
            }
            OnOkEvent(sender, e!);
        }

        /// <summary>
        /// Cancel is offered in every layout, including the error layout.
        /// </summary>
        private void OnClickCancelButton(object? sender, RoutedEventArgs? e)
        {
            if (OnCancelEvent == null)
            {
                return;
            }
            OnCancelEvent(sender, e!);
        }
    }
}
