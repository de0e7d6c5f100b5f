/*
 * Shows one SSO application entry read-only and relays the user's actions on it. The entry comes
 * from InitPage or from the ExtraData of the navigation that loads the page. Both Loaded and
 * LoadCompleted fill the controls from it through InitParameters. Edit and delete clicks are
 * passed on to subscribers. The enable switch writes the flag and a fresh timestamp into the entry
 * and raises OnUpdateItemEvent. The copy buttons put the displayed user name or password on the
 * clipboard. The entry is dropped again on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using PwdMgrCsCore.Data;

using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Properties;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// SsoWinAppPageShow.xaml の相互作用ロジック
    /// </summary>
    public partial class SsoWinAppPageShow : PageFunction<string>
    {
        public delegate void DeleteEventHandler(object sender, RoutedEventArgs e);
        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        public delegate void UpdateItemEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// With no subscriber on an event, its click does nothing. OnUpdateItemEvent listeners get
        /// the changed entry in e.Source rather than the clicked control.
        /// </summary>
        public event DeleteEventHandler? OnDeleteEvent;
        public event EditEventHandler? OnEditEvent;
        public event UpdateItemEventHandler? OnUpdateItemEvent;

        /// <summary>
        /// The entry on display. It stays null until InitPage or the navigation ExtraData supplies
        /// one, and Page_Unloaded resets it to null.
        /// </summary>
        SsoAppListItem? selectedItem = null;
        public SsoWinAppPageShow()
        {
            InitializeComponent();
            // Loaded can fire again when the page is shown again, which is why Page_Loaded removes
            // its LoadCompleted handler before adding it.
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigation can deliver the entry after Loaded, so the page fills itself again once
            // loading completes. Removed first so that a page loaded again registers it only once.
            NavigationService.LoadCompleted -= NavigationService_LoadCompleted;
            NavigationService.LoadCompleted += NavigationService_LoadCompleted;

            InitParameters(selectedItem);
        }
            
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // If the page loads again with no new entry, InitParameters returns early and the
            // controls keep whatever they last showed.
            selectedItem = null;
        }

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // LoadCompleted is raised for every navigation of the service, so loads of other pages
            // are ignored.
            if (e.Content != this)
            {
                return;
            }
            // A missing or wrongly typed ExtraData keeps the entry set by InitPage.
            selectedItem = e.ExtraData as SsoAppListItem ?? selectedItem;

            InitParameters(selectedItem);
        }
        /// <summary>
        /// InitPage only stores the entry; it appears once Page_Loaded or LoadCompleted next calls
        /// InitParameters.
        /// </summary>
        public void InitPage(SsoAppListItem item) {
            selectedItem = item;
        }
        private void InitParameters(SsoAppListItem? item)
        {
            // The offline check runs before the null check, so the edit area is hidden even when
            // there is no entry. Nothing in this page makes it visible again.
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                EditButtonArea.Visibility = Visibility.Hidden;
            }

            if (item == null)
            {
                return;
            }

            // アプリケーション名
            SsoName.Text = item.ssoData.name;
            SsoName.ToolTip = item.ssoData.name;

            // 有効フラグ
            SsoEnableSetting.IsChecked = item.ssoData.enabled;

            // メモ
            SsoComment.Text = item.ssoData.description;

            // プロセス名
            SsoParamProcName.Text = item.ssoData.settings.proc_name;
            // Hidden rather than Collapsed, so an empty process name or title still takes up its
            // layout space.
            SsoParamProcName.Visibility = string.IsNullOrEmpty(item.ssoData.settings.proc_name) ? Visibility.Hidden : Visibility.Visible;

            // タイトル名
            SsoParamTitle.Text = item.ssoData.settings.title;
            SsoParamTitle.Visibility = string.IsNullOrEmpty(item.ssoData.settings.title) ? Visibility.Hidden : Visibility.Visible;

            // ユーザー名
            var ssoUserNameParam = item.ssoData.FindFirstParamUserName();
            if (ssoUserNameParam == null)
            {
                // The label and text are reset so the previous entry's values don't remain. The
                // copy button then copies an empty string.
                SsoParamUserNameGrid.Visibility = Visibility.Hidden;
                SsoParamUserName.ParamLabel = Properties.Resources.RcStrUserName;
                SsoParamUserName.Text = string.Empty;
            }
            else
            {
                SsoParamUserNameGrid.Visibility = Visibility.Visible;
                SsoParamUserName.ParamLabel = ssoUserNameParam.DisplayName();
                // Only the first user-name parameter is shown, even if the entry has more.
                SsoParamUserName.Text = ssoUserNameParam.value.GetText();
            }

            // パスワード
            var ssoPasswordParam = item.ssoData.FindFirstParamUserPassword();
            // Masking is reset on every fill, so a newly shown entry never starts with its
            // password revealed.
            SsoParamUserPassword.IsPasswordVisible = false;
            if (ssoPasswordParam == null)
            {
                SsoParamUserPasswordGrid.Visibility = Visibility.Hidden;
                SsoParamUserPassword.ParamLabel = Properties.Resources.RcStrUserPassword;
                SsoParamUserPassword.Text = string.Empty;
            }
            else
            {
                SsoParamUserPasswordGrid.Visibility = Visibility.Visible;
                SsoParamUserPassword.ParamLabel = ssoPasswordParam.DisplayName();
                SsoParamUserPassword.Text = ssoPasswordParam.value.GetText();
            }

            // アイコンブロック
            if (item.ssoData.icon_image == null)
            {
                SsoIconImage.Source = SsoAppListItem.GetDefaultIconImage(false);
            }
            else
            {
                SsoIconImage.Source = item.ssoData.icon_image;
            }

            // last_update holds Unix seconds, the same form OnClickSsoEnableSetting writes.
            LastUpdated.Text = Util.GetLastUpdateString(item.ssoData.last_update);
        }
        private void OnClickEditButton(object sender, RoutedEventArgs e)
        {
            if (OnEditEvent == null) { return; }
            OnEditEvent(sender, e);
        }

        private void OnClickDeleteButton(object sender, RoutedEventArgs e)
        {
            if (OnDeleteEvent == null) { return; }
            OnDeleteEvent(sender, e);
        }

        private void OnClickSsoEnableSetting(object sender, RoutedEventArgs e)
        {
            if (selectedItem == null) { return; }
            // Without a listener the checkbox still changes on screen, but the entry is not
            // written.
            if (OnUpdateItemEvent == null) { return; }

            // データの更新
            selectedItem.ssoData.enabled = SsoEnableSetting.IsChecked;
            selectedItem.ssoData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
            // UpdateData runs after both fields are set, so it sees the new flag and time.
            selectedItem.UpdateData();

            // Source is replaced so the listener can take the updated entry from e.Source.
            e.Source = selectedItem;
            OnUpdateItemEvent(sender, e);
        }

        
        private void OnClickDownCopyUserNameToClipboard(object sender, RoutedEventArgs e)
        {
            var userName = SsoParamUserName.Text;
            try
            {
                // Any exception from the clipboard or the snackbar is swallowed, so a failed copy
                // shows no message.
                Clipboard.SetText(userName);
                MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrCopyUserName);
            }
            catch { }
        }
        private void OnClickDownCopyPasswordToClipboard(object sender, RoutedEventArgs e)
        {
            var password = SsoParamUserPassword.Text;
            try
            {
                Clipboard.SetText(password);
                MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrCopyPassword);
            }
            catch { }
        }

        public void ToggleSsoEnableSetting(object sender, RoutedEventArgs e)
        {
            // The box is flipped first so that OnClickSsoEnableSetting reads the new state; its
            // null and listener guards still apply.
            SsoEnableSetting.IsChecked = !SsoEnableSetting.IsChecked;
            OnClickSsoEnableSetting(sender, e);
        }
    }
}
