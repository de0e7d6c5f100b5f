/*
 * Shows one SSO mobile app entry read-only: its name, enabled flag, comment, first user-name and
 * password parameters, icon and last update time. The item arrives either through InitPage before
 * navigation or as the ExtraData of the navigation that lands on this page, and both Page_Loaded
 * and LoadCompleted pass it to InitParameters to fill the controls; unloading clears it. Edit and
 * delete clicks are forwarded unchanged to subscribers. Toggling the enabled checkbox writes the
 * flag back into the item, stamps the update time and raises OnUpdateItemEvent. The copy buttons
 * put the displayed user name or password on the clipboard.
 */
using System;
using PwdMgrSettings.Data;
using System.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// Interaction logic for SsoMobileAppPageShow.xaml
    /// </summary>
    public partial class SsoMobileAppPageShow : PageFunction<string>
    {
        public delegate void DeleteEventHandler(object sender, RoutedEventArgs e);
        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        public delegate void UpdateItemEventHandler(object sender, RoutedEventArgs e);

        public event DeleteEventHandler? OnDeleteEvent;
        public event EditEventHandler? OnEditEvent;
        public event UpdateItemEventHandler? OnUpdateItemEvent;

        /// <summary>
        /// Item currently shown and the one the enable toggle writes into; null until InitPage or
        /// navigation supplies one.
        /// </summary>
        private SsoAppListItem? selectedItem;

        public SsoMobileAppPageShow()
        {
            InitializeComponent();
            // Navigation handlers are attached on load rather than here, so they use the
            // NavigationService of the host the page is shown in.
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed first so that a page loaded again registers the handler only once.
            NavigationService.LoadCompleted -= NavigationService_LoadCompleted;
            NavigationService.LoadCompleted += NavigationService_LoadCompleted;
            InitParameters(selectedItem);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // After this, a later load with no new item leaves the controls as they were, because
            // InitParameters returns early on null.
            selectedItem = null;
        }

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // LoadCompleted fires for every navigation in the host, so only navigations that
            // landed on this page are handled.
            if (e.Content != this)
            {
                return;
            }
            // A missing or wrongly typed ExtraData keeps the item set through InitPage.
            selectedItem = e.ExtraData as SsoAppListItem ?? selectedItem;
            InitParameters(selectedItem);
        }

        public void InitPage(SsoAppListItem? item)
        {
            selectedItem = item;
        }

        private void InitParameters(SsoAppListItem? item)
        {
            // If it's offline mode, hide the edit buttons.
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                // Nothing here sets the area back to Visible, so once collapsed it stays collapsed
                // for this page instance.
                EditButtonArea.Visibility = Visibility.Collapsed;
            }
            if (item == null)
                return;

            // Initialize to the current values
            SsoName.Text = item.ssoData.name;
            SsoName.ToolTip = item.ssoData.name;
            SsoEnableSetting.IsChecked = item.ssoData.enabled;
            SsoComment.Text = item.ssoData.description;
            // User name
            var userName = item.ssoData.FindFirstParamUserName();
            // With no user-name parameter the row is hidden and its label and text are reset, so a
            // previous item's value is neither shown nor copied.
            if (userName == null)
            {
                SsoParamUserNameGrid.Visibility = Visibility.Collapsed;
                SsoParamUserName.ParamLabel = Properties.Resources.RcStrUserName;
                SsoParamUserName.Text = string.Empty;
            }
            else
            {
                SsoParamUserNameGrid.Visibility = Visibility.Visible;
                SsoParamUserName.ParamLabel = userName.DisplayName();
                SsoParamUserName.Text = userName.value.GetText();
            }
            // User password
            var userPassword = item.ssoData.FindFirstParamUserPassword();
            // The password is masked each time an item is shown, even if it was revealed for the
            // previous one.
            SsoParamUserPassword.IsPasswordVisible = false;
            if (userPassword == null)
            {
                SsoParamUserPasswordGrid.Visibility = Visibility.Collapsed;
                SsoParamUserPassword.ParamLabel = Properties.Resources.RcStrUserPassword;
                SsoParamUserPassword.Text = string.Empty;
            }
            else
            {
                SsoParamUserPasswordGrid.Visibility = Visibility.Visible;
                SsoParamUserPassword.ParamLabel = userPassword.DisplayName();
                SsoParamUserPassword.Text = userPassword.value.GetText();
            }

            // Applying images
            if (item.ssoData.icon_image == null)
            {
                // Falls back to the shared default icon when the item carries none.
                SsoIconImage.Source = SsoAppListItem.GetDefaultIconImage(true);
            }
            else
            {
                SsoIconImage.Source = item.ssoData.icon_image;
            }
            LastUpdated.Text = PwdMgrCsCore.Data.Util.GetLastUpdateString(item.ssoData.last_update);
        }

        private void OnClickEditButton(object sender, RoutedEventArgs e)
        {
            // Sender and arguments go to subscribers untouched; with no subscriber the click does
            // nothing.
            if (OnEditEvent == null)
                return;
            OnEditEvent.Invoke(sender, e);
        }

        private void OnClickDeleteButton(object sender, RoutedEventArgs e)
        {
            if (OnDeleteEvent == null)
                return;
            OnDeleteEvent.Invoke(sender, e);
        }

        private void OnClickSsoEnableSetting(object sender, RoutedEventArgs e)
        {
            // Without an item or a subscriber the checkbox still flips on screen, but nothing is
            // written to the item.
            if (selectedItem == null)
            {
                return;
            }
            if (OnUpdateItemEvent == null)
            {
                return;
            }
            // Change the status to enabled/disabled.
            selectedItem.ssoData.enabled = SsoEnableSetting.IsChecked;
            // Stamped as the current time in Unix seconds, the value later passed to
            // GetLastUpdateString when the item is shown again.
            selectedItem.ssoData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
            // Data update
            selectedItem.UpdateData();
            // Event occurred
            e.Source = selectedItem;
            // Subscribers receive the changed item through e.Source, which replaces the control
            // that raised the click.
            OnUpdateItemEvent.Invoke(sender, e);
        }

        private void OnClickDownCopyUserNameToClipboard(object sender, RoutedEventArgs e)
        {
            // Get data
            string userName = SsoParamUserName.Text;
            // Copy to clipboard
            try
            {
                // Any failure, such as the clipboard being held by another process, is swallowed
                // and no notification is shown.
                Clipboard.SetText(userName);
                // Display notification
                MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrCopyUserName);
            }
            catch
            {
                // Do nothing
            }
        }

        private void OnClickDownCopyPasswordToClipboard(object sender, RoutedEventArgs e)
        {
            // Get data
            string password = SsoParamUserPassword.Text;
            // Copy to clipboard
            try
            {
                // Copies the Text value whether or not the password is currently masked; failures
                // are swallowed as for the user name.
                Clipboard.SetText(password);
                // Display notification
                MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrCopyPassword);
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Lets callers flip the enabled state from outside: it inverts the checkbox, then runs the
        /// same write-back and event as a user click, so with no item or subscriber only the
        /// checkbox changes.
        /// </summary>
        public void ToggleSsoEnableSetting(object sender, RoutedEventArgs e)
        {
            // Reverse the setting status.
            SsoEnableSetting.IsChecked = !SsoEnableSetting.IsChecked;
            OnClickSsoEnableSetting(sender, e);
        }
    }
}
