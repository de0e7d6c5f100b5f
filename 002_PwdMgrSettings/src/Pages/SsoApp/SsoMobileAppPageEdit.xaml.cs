/*
 * Lets the user edit an existing mobile-type SSO entry. InitPage must run first: it stores the
 * list item and copies its name, description, icon and first user name and password values into
 * the controls. The OK handler checks the name, then clones the stored data and gives it a new
 * user name and password pair with the mobile setting type. It writes the clone back into the same
 * item and passes that item to OnEditEvent listeners through e.Source. Two side buttons fill the
 * fields from a user list dialog or a password generator dialog, and unloading the page drops the
 * stored item.
 */
using System;
using PwdMgrCsCore.Data;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// Interaction logic for SsoMobileAppPageEdit.xaml
    /// </summary>
    public partial class SsoMobileAppPageEdit : PageFunction<string>
    {
        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        public delegate void CancelEventHandler(object sender, RoutedEventArgs e);

        public event EditEventHandler? OnEditEvent;
        public event CancelEventHandler? OnCancelEvent;

        /// <summary>
        /// Set by InitPage and cleared on unload; while it is null the OK handler does nothing.
        /// </summary>
        private SsoAppListItem? selectedItem;
        /// <summary>
        /// Icon for the entry; null means the entry has no icon of its own, and ChangeIconImage
        /// shows the default image instead.
        /// </summary>
        private BitmapImage? iconImage;

        public SsoMobileAppPageEdit()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
            // Register event
            SsoParamUserName.OnClickButton1Event += OnClickParamUserNameSelectionButton;
            SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // After unload, OK is ignored until InitPage supplies an item again.
            selectedItem = null;
        }

        public void InitPage(SsoAppListItem item)
        {
            // Initial input
            selectedItem = item;
            SsoName.Text = item.ssoData.name;
            SsoComment.Text = item.ssoData.description;
            iconImage = item.ssoData.icon_image;
            var userName = item.ssoData.FindFirstParamUserName();
            // A missing parameter gives an empty box rather than null text.
            SsoParamUserName.Text = userName != null ? userName.value.GetText() : string.Empty;
            var userPassword = item.ssoData.FindFirstParamUserPassword();
            SsoParamUserPassword.Text = userPassword != null ? userPassword.value.GetText() : string.Empty;
            ChangeIconImage(iconImage);
            // Clears error marks left from an earlier edit, since the same page instance can be
            // reused for another item.
            SsoName.IsErrorStyle = false;
            WarnValidationError.Visibility = Visibility.Collapsed;
            SsoName.SetFocus();
        }

        private void OnClickIconImage(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new()
            {
                Title = Properties.Resources.RcStrImageSelectionDlgTitle,
                DefaultExt = ".png",
                Filter = Properties.Resources.RcStrImageSelectionDlgExt,
            };
            if (dlg.ShowDialog() != true)
                return;
            // If the Uri or BitmapImage constructor throws, iconImage is not reassigned and the
            // displayed icon stays as it was.
            try
            {
                iconImage = new BitmapImage(new Uri(dlg.FileName));
                ChangeIconImage(iconImage);
            }
            catch
            {
                // Do nothing
            }

        }

        private void ChangeIconImage(BitmapImage? image)
        {
            if (image == null)
            {
                // Change the image to the default.
                SsoIconImage.Source = SsoAppListItem.GetDefaultIconImage(true);
            }
            else
            {
                SsoIconImage.Source = image;
            }
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // Without a listener or a loaded item there is nobody to hand the result to, so
            // validation is skipped too.
            if (OnEditEvent == null || selectedItem == null)
                return;
            if (IsValid() == false)
                return; // Invalid input
            var item = selectedItem;
            // Changes are made on a clone, so the item's data is replaced only through item.Set,
            // after validation has passed.
            var data = item.ssoData.Clone();
            data.name = SsoName.Text;
            data.description = SsoComment.Text;
            data.icon_image = iconImage;
            // Any other parameters the entry had are dropped and its settings are cleared, so the
            // saved data holds exactly the two mobile parameters added below.
            data.param.Clear();
            data.settings.Clear();
            data.settings.type = AppSsoData.SETTING_TYPE.MOBILE;
            AppSsoData.Param userName = AppSsoData.Param.CreateParamMobileUserName(SsoParamUserName.Text);
            data.param.Add(userName);
            AppSsoData.Param userPassword = AppSsoData.Param.CreateParamMobileUserPassword(SsoParamUserPassword.Text);
            data.param.Add(userPassword);
            // Modification time in Unix seconds; for example, one hour after the epoch gives 3600.
            data.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
            item.Set(data);
            // Listeners find the updated item in e.Source; it is the same object that InitPage
            // received.
            e.Source = item;
            OnEditEvent.Invoke(sender, e);
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            if (OnCancelEvent == null)
                return;
            OnCancelEvent.Invoke(sender, e);
        }

        private void OnClickParamUserNameSelectionButton(object sender, RoutedEventArgs e)
        {
            // Display the UI to source the data
            UserListWindow window = new(UserListWindow.Type.SsoApp)
            {
                Owner = Application.Current.MainWindow
            };
            // With an empty user list the dialog is never shown and both fields keep their text,
            // but the window is still closed below.
            if (window.Count > 0)
            {
                if (window.ShowDialog() == true)
                {
                    // Accepting a user overwrites both fields, including any password typed
                    // before.
                    SsoParamUserName.Text = window.SelectedUserName;
                    SsoParamUserPassword.Text = window.SelectedPassword;
                }
            }
            window.Close();
        }

        private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
        {
            // Display the UI to source the data
            RandPwdGeneratorWindow window = new()
            {
                Owner = Application.Current.MainWindow
            };
            // When the dialog returns false, the current password is kept.
            if (window.ShowDialog() == false)
                return;
            SsoParamUserPassword.Text = window.GetPassword();
        }

        private bool IsValid()
        {
            bool valid = true;
            // Only the name is checked; the error style and the warning are set in both
            // directions, so a corrected name also clears earlier error marks.
            if (AppSsoData.IsNameValid(SsoName.Text))
            {
                SsoName.IsErrorStyle = false;
            }
            else
            {
                SsoName.IsErrorStyle = true;
                valid = false;
            }
            // Display validation error
            if (valid)
            {
                WarnValidationError.Visibility = Visibility.Collapsed;
            }
            else
            {
                WarnValidationError.Visibility = Visibility.Visible;
            }
            return valid; // True if no issues
        }
    }
}
