/*
 * Lets the user edit one single sign-on entry whose settings type is set to MAC_APP, and hands the
 * edited entry back through OnEditEvent. InitPage must run first: it copies a clone of the entry
 * into the form controls and into ssoParams, and picks the first user-name and password parameters
 * to show in their own fields. Text typed into those two fields is written back into the matching
 * parameter objects by MergeUserNameOrPwdParam. That happens before the parameters are cloned into
 * the inspect snapshot, passed to the advanced view, or saved. The OK button validates the form
 * and builds a fresh clone of the entry from the controls. It then updates the list item in place
 * and raises OnEditEvent with the item as e.Source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

using PwdMgrCsCore;
using PwdMgrCsCore.Data;

namespace PwdMgrSettings.Pages.SsoApp
{
    public partial class SsoMacAppPageEdit : PageFunction<string>
    {
        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Raised only by the OK button, after validation passes and the item has been updated;
        /// with no subscriber the OK button does nothing at all.
        /// </summary>
        public event EditEventHandler? OnEditEvent;

        public delegate void CancelEventHandler(object sender, RoutedEventArgs e);
        public event CancelEventHandler? OnCancelEvent;

        /// <summary>
        /// Entry under edit, set by InitPage and cleared on unload; while it is null the OK button
        /// returns without saving.
        /// </summary>
        private SsoAppListItem? selectedItem = null;
        /// <summary>
        /// Null means no custom icon: the default icon is shown, and null is stored on OK.
        /// </summary>
        private BitmapImage? iconImage = null;

        /// <summary>
        /// Holds the parameter objects of the clone made in InitPage, the same references held by
        /// usernameParam and passwordParam, so the identity checks in MergeUserNameOrPwdParam can
        /// match them.
        /// </summary>
        private ObservableCollection<AppSsoData.Param> ssoParams = new ObservableCollection<AppSsoData.Param>();

        private IntPtr _selectedWindow = IntPtr.Zero;
        /// <summary>
        /// Snapshot of the form built by CreateInspectData; while it is non-null, CreateInspectData
        /// returns it unchanged.
        /// </summary>
        private WindowSearch.AppSso? inspectAppSso = null;

        /// <summary>
        /// First parameter that IsParamUserName (or IsParamUserPassword) accepts, or null when
        /// there is none, which hides the matching field.
        /// </summary>
        private AppSsoData.Param? usernameParam = null;
        private AppSsoData.Param? passwordParam = null;


        public SsoMacAppPageEdit()
        {
            this.InitializeComponent();

            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;

            // Button1 on the user-name field opens the saved-user picker; on the password field it
            // opens the password generator.
            SsoParamUserName.OnClickButton1Event += OnClickParamUserNameSelectionButton;
            SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;

            // Default choice until InitPage selects the entry's own condition.
            SsoParamConditionInclude.IsChecked = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // After unload the OK button stays inert until InitPage is called again.
            selectedItem = null;
        }

        public void InitPage(SsoAppListItem item)
        {
            Trace.WriteLine("InitPage", "SsoWinAppPageEdit");
            // Reset so a parameter from the previously edited entry cannot be matched or shown.
            usernameParam = null;
            passwordParam = null;
            selectedItem = item;

            // The form works on a clone, so item.ssoData is replaced only through item.Set on OK.
            var ssoData = item.ssoData.Clone();
            SsoName.Text = ssoData.name;
            SsoComment.Text = ssoData.description;
            iconImage = ssoData.icon_image;

            var ssoSettings = ssoData.settings;
            SsoParamTitle.Text = ssoSettings.title;
            SsoParamSubTitle.Text = ssoSettings.subtitle;
            SsoParamProcName.Text = ssoSettings.proc_name;

            switch (ssoSettings.condition)
            {
                case AppSsoData.SETTIONG_CONDITION.INCLUDE:
                    SsoParamConditionInclude.IsChecked = true;
                    break;
                case AppSsoData.SETTIONG_CONDITION.PREFIX:
                    SsoParamConditionPrefix.IsChecked = true;
                    break;
                default:
                    // SAME and any condition value not listed above both select the exact-match
                    // radio button.
                    SsoParamConditionSame.IsChecked = true;
                    break;
            }

            ssoParams.Clear();
            foreach (AppSsoData.Param param in ssoData.param)
            {
                ssoParams.Add(param);

                // The continue means a parameter taken as the user name is never also tested as
                // the password. For params [u1, p1, u2], u1 and p1 are picked, and u2 stays only
                // in the list.
                if (usernameParam == null && param.IsParamUserName())
                {
                    usernameParam = param;
                    continue;
                }
                if (passwordParam == null && param.IsParamUserPassword())
                {
                    passwordParam = param;
                    continue;
                }
            }

            // Runs after the loop, because both parameter references must be known before the
            // fields are filled.
            ChangeIconImage(iconImage);
            SetUserNameParam(usernameParam);
            SetUserPasswordParam(passwordParam);


            // Clears error marks left by an earlier IsValid call on another entry.
            SsoName.IsErrorStyle = false;
            SsoParamTitle.IsErrorStyle = false;
            SsoParamSubTitle.IsErrorStyle = false;
            SsoParamProcName.IsErrorStyle = false;
            SsoComment.IsErrorStyle = false;
            WarnValidationError.Visibility = Visibility.Collapsed;

            // inspectAppSso must be null here for a new snapshot to be built, so the earlier
            // entry's snapshot is dropped first.
            inspectAppSso = null;
            // Must follow the control setup above, because the snapshot is read from the controls.
            // Its merge step changes nothing here, since the fields were just filled from the same
            // parameters.
            inspectAppSso = CreateInspectData();

            SsoName.SetFocus();
        }

        private void OnClickIconImage(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Properties.Resources.RcStrImageSelectionDlgTitle,
                DefaultExt = ".png",
                Filter = Properties.Resources.RcStrImageSelectionDlgExt
            };
            // ShowDialog returns a nullable bool, and null counts as cancel; cancelling keeps the
            // current icon.
            if ((bool)!dialog.ShowDialog()!.GetValueOrDefault())
            {
                return;
            }
            try
            {
                // If the file cannot be loaded, the exception is swallowed below and both
                // iconImage and the shown icon keep their earlier values.
                iconImage = new BitmapImage(new Uri(dialog.FileName));
                ChangeIconImage(iconImage);
            }
            catch
            {
                // 例外は無視する
            }
        }

        private void ChangeIconImage(BitmapImage? image)
        {
            // Only the display falls back to the default icon; iconImage itself stays null.
            if (image == null)
            {
                SsoIconImage.Source = SsoAppListItem.GetDefaultIconImage(false);
            }
            else
            {
                SsoIconImage.Source = image;
            }
        }

        /// <summary>
        /// Builds a search snapshot from the form: name, settings type, title, subtitle, process
        /// name, condition and cloned parameters (no description or icon). Any exception is traced
        /// and null is returned.
        /// </summary>
        private WindowSearch.AppSso? CreateInspectData()
        {
            if (inspectAppSso != null)
            {
                return inspectAppSso;
            }

            try
            {
                AppSsoData ssoAppData = new AppSsoData();

                ssoAppData.name = SsoName.Text;
                ssoAppData.settings.type = AppSsoData.SETTING_TYPE.MAC_APP;
                ssoAppData.settings.title = SsoParamTitle.Text;
                ssoAppData.settings.subtitle = SsoParamSubTitle.Text;
                ssoAppData.settings.proc_name = SsoParamProcName.Text;

                // IsChecked is a nullable bool; a null value would throw on this cast, which the
                // catch below turns into a null result.
                if ((bool)SsoParamConditionInclude.IsChecked!)
                {
                    ssoAppData.settings.condition = AppSsoData.SETTIONG_CONDITION.INCLUDE;
                }
                else if ((bool)SsoParamConditionPrefix.IsChecked!)
                {
                    ssoAppData.settings.condition = AppSsoData.SETTIONG_CONDITION.PREFIX;
                }
                else
                {
                    ssoAppData.settings.condition = AppSsoData.SETTIONG_CONDITION.SAME;
                }

                foreach (AppSsoData.Param param in ssoParams)
                {
                    // Merging before cloning makes the clone carry the current text of the
                    // user-name and password fields.
                    MergeUserNameOrPwdParam(param);
                    ssoAppData.param.Add(param.Clone());
                }

                return WindowSearch.AppSso.FromAppSsoData(ssoAppData);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e.Message, "CreateInspectData");
            }
            return null;
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            if (OnEditEvent == null)
            {
                return;
            }
            if (this.selectedItem == null)
            {
                return;
            }
            // IsValid also marks every failing field and shows the warning, so the user sees why
            // nothing happened.
            if (IsValid() == false)
            {
                return;
            }

            SsoAppListItem item = this.selectedItem;
            // Starts from the item's current data, so fields the form does not set, such as those
            // beyond name, description, icon and settings, are kept.
            AppSsoData ssoAppData = item.ssoData.Clone();

            ssoAppData.name = SsoName.Text;
            ssoAppData.description = SsoComment.Text;
            ssoAppData.icon_image = iconImage;

            ssoAppData.settings.type = AppSsoData.SETTING_TYPE.MAC_APP;
            ssoAppData.settings.title = SsoParamTitle.Text;
            ssoAppData.settings.subtitle = SsoParamSubTitle.Text;
            ssoAppData.settings.proc_name = SsoParamProcName.Text;

            if ((bool)SsoParamConditionInclude.IsChecked!)
            {
                ssoAppData.settings.condition = AppSsoData.SETTIONG_CONDITION.INCLUDE;
            }
            else if ((bool)SsoParamConditionPrefix.IsChecked!)
            {
                ssoAppData.settings.condition = AppSsoData.SETTIONG_CONDITION.PREFIX;
            }
            else
            {
                ssoAppData.settings.condition = AppSsoData.SETTIONG_CONDITION.SAME;
            }

            // Rebuilt from ssoParams so parameters added or removed in the advanced view are
            // saved.
            ssoAppData.param.Clear();
            foreach (AppSsoData.Param param in ssoParams)
            {
                MergeUserNameOrPwdParam(param);
                ssoAppData.param.Add(param.Clone());
            }
            // Stored as whole seconds since the Unix epoch.
            ssoAppData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();

            // The item is updated before the event is raised, so handlers already see the new data
            // through e.Source.
            item.Set(ssoAppData);

            e.Source = item;

            OnEditEvent(sender, e);
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            if (OnCancelEvent == null)
            {
                return;
            }

            OnCancelEvent(sender, e);
        }

        private void OnClickConditionRadio(object sender, RoutedEventArgs e)
        {
            // Relabels the title and subtitle fields with the chosen match mode. Exact match is
            // the fallback when neither of the other two buttons is checked.
            if ((bool)SsoParamConditionInclude.IsChecked!)
            {
                SsoParamTitle.ParamLabel = Properties.Resources.RcStrSsoWindowTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
                SsoParamSubTitle.ParamLabel = Properties.Resources.RcStrSsoWindowSubTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
                return;
            }
            if ((bool)SsoParamConditionPrefix.IsChecked!)
            {
                SsoParamTitle.ParamLabel = Properties.Resources.RcStrSsoWindowTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
                SsoParamSubTitle.ParamLabel = Properties.Resources.RcStrSsoWindowSubTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
                return;
            }

            // 大文字小文字を区別して完全一致
            SsoParamTitle.ParamLabel = Properties.Resources.RcStrSsoWindowTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionSame + " )";
            SsoParamSubTitle.ParamLabel = Properties.Resources.RcStrSsoWindowSubTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionSame + " )";
        }

        private void OnClickOpenAdvancedViewButton(object sender, RoutedEventArgs e)
        {
            // merge
            foreach (AppSsoData.Param param in ssoParams)
            {
                MergeUserNameOrPwdParam(param);
            }

            var settingType = AppSsoData.SETTING_TYPE.MAC_APP;
            SsoMacAppAdvancedView win = new SsoMacAppAdvancedView();
            // The view gets the ssoParams collection itself, so any changes it makes apply
            // directly to this page's list.
            win.Init(ssoParams);
            win.Owner = PwdMgrSettings.MainWindow.GetWindow();
            // Only a false result is treated as cancel; a null result falls through and re-reads
            // the parameters.
            if (win.ShowDialog() == false)
            {
                // cancel
                return;
            }

            usernameParam = null;
            passwordParam = null;
            if (inspectAppSso != null)
            {
                // 入力チェック用にパラメーターをクリアしておく
                inspectAppSso.Params.Clear();
            }
            // Picks the first user-name and password parameters again, since the list may have
            // changed. The else-if keeps one parameter from filling both roles, as in InitPage.
            foreach (AppSsoData.Param param in ssoParams)
            {
                if (usernameParam == null && param.IsParamUserName())
                {
                    usernameParam = param;
                }
                else if (passwordParam == null && param.IsParamUserPassword())
                {
                    passwordParam = param;
                }

                if (inspectAppSso != null)
                {
                    // Keeps the snapshot's parameters in step with the edited list, converted with
                    // the MAC_APP settings type.
                    inspectAppSso.Params.Add(WindowSearch.AppSso.Param.FromAppSsoData(param, settingType));
                }
            }

            SetUserNameParam(usernameParam);
            SetUserPasswordParam(passwordParam);
        }

        private void OnClickParamUserNameSelectionButton(object sender, RoutedEventArgs e)
        {
            UserListWindow win = new UserListWindow(UserListWindow.Type.SsoApp);
            win.Owner = System.Windows.Application.Current.MainWindow;
            // The picker is shown only when it has entries, and it is closed either way.
            if (win.Count > 0)
            {
                if (win.ShowDialog().GetValueOrDefault())
                {
                    SsoParamUserName.Text = win.SelectedUserName;
                    // Fills the password field too, even when it is collapsed because the entry
                    // has no password parameter; that text is then never merged.
                    SsoParamUserPassword.Text = win.SelectedPassword;
                }
            }
            win.Close();
        } 

        private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
        {
            RandPwdGeneratorWindow win = new RandPwdGeneratorWindow();
            win.Owner = System.Windows.Application.Current.MainWindow;
            // A null dialog result is not treated as cancel, so the password field is overwritten
            // with GetPassword.
            if (win.ShowDialog() == false)
            {
                return;
            }
            SsoParamUserPassword.Text = win.GetPassword();
        }

        /// <summary>
        /// Matches by reference, not by value, so only the chosen user-name or password parameter
        /// is updated. For example, if the field holds "bob" and the parameter text is "alice", the
        /// parameter becomes "bob". Any other parameter is left alone.
        /// </summary>
        private void MergeUserNameOrPwdParam(AppSsoData.Param param)
        {
            if (this.usernameParam != null && this.usernameParam == param)
            {
                // string.Compare here is culture-sensitive, so text that differs only in ways that
                // culture comparison ignores is not written back.
                if (string.Compare(SsoParamUserName.Text, param.value.GetText()) != 0)
                {
                    param.value.SetText(SsoParamUserName.Text);
                }
                return;
            }

            if (this.passwordParam != null && this.passwordParam == param)
            {
                if (string.Compare(SsoParamUserPassword.Text, param.value.GetText()) != 0)
                {
                    param.value.SetText(SsoParamUserPassword.Text);
                }
                return;
            }
        }

        private void SetUserNameParam(AppSsoData.Param? p)
        {
            // With no parameter, the field is reset and hidden, and its text is never merged into
            // any parameter.
            if (p == null)
            {
                SsoParamUserName.ParamLabel = Properties.Resources.RcStrUserName;
                SsoParamUserName.Text = string.Empty;
                SsoParamUserName.Visibility = Visibility.Collapsed;
                return;
            }

            SsoParamUserName.ParamLabel = p.DisplayName();
            SsoParamUserName.Text = p.value.GetText();
            SsoParamUserName.Visibility = Visibility.Visible;
        }

        private void SetUserPasswordParam(AppSsoData.Param? p)
        {
            if (p == null)
            {
                SsoParamUserPassword.ParamLabel = Properties.Resources.RcStrUserPassword;
                SsoParamUserPassword.Text = string.Empty;
                SsoParamUserPassword.Visibility = Visibility.Collapsed;
                return;
            }

            SsoParamUserPassword.ParamLabel = p.DisplayName();
            SsoParamUserPassword.Text = p.value.GetText();
            SsoParamUserPassword.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Checks every field without stopping at the first failure, so each failing field gets its
        /// error style in one pass. Returns true only when all checks pass.
        /// </summary>
        private bool IsValid()
        {
            bool isValid = true;

            // 名前
            if (AppSsoData.IsNameValid(SsoName.Text))
            {
                SsoName.IsErrorStyle = false;
            }
            else
            { 
                SsoName.IsErrorStyle = true;
                isValid = false;
            }
            // With a process name present, both the process name and the title are checked, with
            // the title validated using true as its second argument.
            if (String.IsNullOrEmpty(SsoParamProcName.Text) == false)
            {
                // プロセス名
                if (AppSsoData.SsoSettings.IsProcNameValid(SsoParamProcName.Text, false))
                {
                    SsoParamProcName.IsErrorStyle = false;
                }
                else
                {
                    SsoParamProcName.IsErrorStyle = true;
                    isValid = false;
                }

                // ウィンドウタイトル
                if (AppSsoData.SsoSettings.IsTitleValid(SsoParamTitle.Text, true))
                {
                    SsoParamTitle.IsErrorStyle = false;
                }
                else
                {
                    SsoParamTitle.IsErrorStyle = true;
                    isValid = false;
                }
            }
            else
            { 
                // プロセス名とタイトルの内容が両方空ダメ
                if (String.IsNullOrEmpty(SsoParamTitle.Text))
                {
                    SsoParamProcName.IsErrorStyle = true;
                    SsoParamTitle.IsErrorStyle = false;
                    isValid = false;
                }
                else
                {
                    if (AppSsoData.SsoSettings.IsTitleValid(SsoParamTitle.Text, false))
                    {
                        SsoParamProcName.IsErrorStyle = false;
                        SsoParamTitle.IsErrorStyle = false;
                    }
                    else
                    {
                        SsoParamProcName.IsErrorStyle = false;
                        SsoParamTitle.IsErrorStyle = true;
                        isValid = false;
                    }
                }
            }

            // ウィンドウサブタイトル
            if (AppSsoData.SsoSettings.IsSubTitleValid(SsoParamSubTitle.Text))
            {
                SsoParamSubTitle.IsErrorStyle = false;
            }
            else
            {
                SsoParamSubTitle.IsErrorStyle = true;
                isValid = false;
            }

            // 説明
            if (AppSsoData.IsDescriptionValid(SsoComment.Text))
            {
                SsoComment.IsErrorStyle = false;
            }
            else
            {
                SsoComment.IsErrorStyle = true;
                isValid = false;
            }

            // 入力不備通知
            if (isValid)
            {
                // The warning banner reflects the overall result and is hidden again once every
                // field passes.
                WarnValidationError.Visibility = Visibility.Collapsed;
            }
            else
            {
                WarnValidationError.Visibility = Visibility.Visible;
            }

            return isValid;
        }
    }
}
