using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PwdMgrSettings.Data;

namespace PwdMgrSettings.Controls
{
    /// <summary>
    /// The signed-in user's name and status, and the menu of user jobs. A click on an item raises
    /// OnClickUserMenuEvent with that item as the sender.
    /// </summary>
    public partial class UserMenu : UserControl
    {
        public delegate void UserMenuEventHandler(object sender, RoutedEventArgs e);
        public event UserMenuEventHandler OnClickUserMenuEvent;

        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register(nameof(UserName), typeof(string), typeof(UserMenu));
        public static readonly DependencyProperty UserStatusImageSourceProperty = DependencyProperty.Register(nameof(UserStatusImageSource), typeof(string), typeof(UserMenu));

        public string UserName
        {
            get => (string)GetValue(UserNameProperty);
            set => SetValue(UserNameProperty, value);
        }

        public string UserStatusImageSource
        {
            get => (string)GetValue(UserStatusImageSourceProperty);
            set => SetValue(UserStatusImageSourceProperty, value);
        }

        public UserMenu()
        {
            InitializeComponent();
        }

        private void OnClickUserMenuButton(object sender, RoutedEventArgs e)
        {
            UserMenuList.PlacementTarget = UserMenuButton;
            UserMenuList.Placement = PlacementMode.Bottom;
            UserMenuList.IsOpen = true;
        }

        /// <summary>
        /// Backup and restore handle personal settings, so they follow the personal sign-on
        /// permission however the menu opens (left or right click).
        /// </summary>
        private void OnOpenedUserMenu(object sender, RoutedEventArgs e)
        {
            Visibility personal = SettingsCtrl.GetInstance().EnablePersonalSso ? Visibility.Visible : Visibility.Collapsed;
            UserMenuBackupPersonalSettings.Visibility = personal;
            UserMenuRestorePersonalSettings.Visibility = personal;
        }

        private void OnClickUserMenuItem(object sender, RoutedEventArgs e)
        {
            OnClickUserMenuEvent?.Invoke(sender, e);
        }
    }
}
