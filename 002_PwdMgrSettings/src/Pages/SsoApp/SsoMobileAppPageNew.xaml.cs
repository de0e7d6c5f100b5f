/*
 * Collects input for a new mobile-type SSO entry. InitPage clears every field and the edit flag,
 * and it can hide Cancel or skip taking focus. Text changes and a newly chosen icon set IsEdited,
 * so the form can report input that has not been saved. The OK handler checks the name, then
 * builds a fresh enabled AppSsoData with a user name and password pair and wraps it in a new list
 * item. It passes that item to OnCreateEvent listeners through e.Source. When loaded, the page
 * hides itself if SettingsCtrl reports an offline login.
 */
using System;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// Interaction logic for SsoMobileAppPageNew.xaml
    /// </summary>
    public partial class SsoMobileAppPageNew : PageFunction<string>
    {
        public delegate void CreateEventHandler(object sender, RoutedEventArgs e);
        public delegate void CancelEventHandler(object sender, RoutedEventArgs e);

        public event CreateEventHandler? OnCreateEvent;
        public event CancelEventHandler? OnCancelEvent;

        /// <summary>
        /// Set to true by OnChangedTextBox and by ChangeIconImage when it gets an image; only
        /// InitPage sets it back to false.
        /// </summary>
        public bool IsEdited = false;
        private BitmapImage? iconImage = null;
        /// <summary>
        /// Holds the image source defined in XAML, so InitPage can restore it after the user has
        /// picked another icon.
        /// </summary>
        private ImageSource? defaultIcon;

        public SsoMobileAppPageNew()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
            // Must come after InitializeComponent, which creates SsoIconImage; it is read before
            // any user choice can replace it.
            defaultIcon = SsoIconImage.Source;
            // Register event
            SsoParamUserName.OnClickButton1Event += OnClickParamUserNameSelectionButton;
            SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // If it's offline mode, hide the page.
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                // The whole page is collapsed, not just disabled, so no entry can be created
                // during an offline login.
                Visibility = Visibility.Collapsed;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void InitPage(bool enableCancel, bool notFocus = false)
        {
            CancelButton.IsEnabled = enableCancel;
            // Collapsing removes the button from layout rather than leaving an empty gap.
            CancelButton.Visibility = enableCancel ? Visibility.Visible : Visibility.Collapsed;
            SsoIconImage.Source = defaultIcon;
            SsoName.Text = string.Empty;
            SsoComment.Text = string.Empty;
            // With no icon chosen, the new entry is created with a null icon_image.
            iconImage = null;
            SsoParamUserName.Text = string.Empty;
            SsoParamUserPassword.Text = string.Empty;
            SsoName.IsErrorStyle = false;
            WarnValidationError.Visibility = Visibility.Collapsed;
            // Done after all fields are cleared, so the flag ends false even if clearing the boxes
            // raised OnChangedTextBox.
            IsEdited = false; // Initialize edit flag
            // Callers pass notFocus as true to reset the form without taking keyboard focus.
            if (notFocus == false)
            {
                SsoName.SetFocus();
            }
        }

        private void OnChangedTextBox(object? sender, RoutedEventArgs e)
        {
            IsEdited = true;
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
            // A null image is ignored here; restoring the default icon is left to InitPage.
            if (image != null)
            {
                SsoIconImage.Source = image;
                SsoIconImage.Opacity = 1.0;
                IsEdited = true; // Record media changes
            }
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // Without a listener there is nobody to receive the new item, so the click is ignored
            // before validation.
            if (OnCreateEvent == null)
                return;
            if (IsValid() == false)
                return; // Invalid input
            // The nested settings initializer assigns type on the settings instance the object
            // already has; it does not create a new one.
            AppSsoData appSso = new()
            {
                name = SsoName.Text,
                description = SsoComment.Text,
                icon_image = iconImage,
                settings =
                {
                    type = AppSsoData.SETTING_TYPE.MOBILE
                }
            };
            AppSsoData.Param userName = AppSsoData.Param.CreateParamMobileUserName(SsoParamUserName.Text);
            appSso.param.Add(userName);
            AppSsoData.Param userPassword = AppSsoData.Param.CreateParamMobileUserPassword(SsoParamUserPassword.Text);
            appSso.param.Add(userPassword);
            // New entries always start enabled.
            appSso.enabled = true;
            appSso.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
            // Wrapping the data in a list item gives listeners the same kind of object in e.Source
            // that the edit page sends.
            SsoAppListItem copyItem = new(appSso);
            e.Source = copyItem;
            OnCreateEvent.Invoke(sender, e);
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
            // An empty user list means no dialog is shown and the fields stay unchanged, but the
            // window is still closed.
            if (window.Count > 0)
            {
                if (window.ShowDialog() == true)
                {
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
            // When the dialog returns false, the password field keeps its text.
            if (window.ShowDialog() == false)
                return;
            SsoParamUserPassword.Text = window.GetPassword();
        }

        private bool IsValid()
        {
            bool valid = true;
            // The name is the only field checked; the user name and password may be empty.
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
                // The warning is hidden on success, so a message from an earlier failed attempt
                // disappears.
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
