using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoApp;
using PwdMgrSettings.Pages.SsoWeb;

namespace PwdMgrSettings
{
    /// <summary>
    /// Lists the accounts (user name and password) of the personal web or app entries, one row per
    /// user name, to copy one into the entry being edited.
    /// </summary>
    public partial class UserListWindow : Window
    {
        public enum Type
        {
            SSoWeb,
            SsoApp,
        }

        private readonly Themes.ShadowFrame shadowFrame;
        private readonly List<UserListItem> items;

        public UserListWindow(Type type)
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);

            SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
            if (type == Type.SSoWeb)
            {
                settings.GetSsoWebPersonalData(out List<SsoWebListItem> web);
                items = web.Distinct(new SsoWebListItemComparer())
                    .Where(x => !string.IsNullOrEmpty(UserListItem.SsoDataUserName(x)))
                    .Select(x => new UserListItem { Name = UserListItem.SsoDataUserName(x), Password = UserListItem.SsoDataPassword(x) })
                    .ToList();
            }
            else
            {
                settings.GetSsoAllAppPersonalData(out List<SsoAppListItem> apps);
                items = apps.Distinct(new SsoAppListItemComparer())
                    .Where(x => !string.IsNullOrEmpty(UserListItem.SsoDataUserName(x)))
                    .Select(x => new UserListItem { Name = UserListItem.SsoDataUserName(x), Password = UserListItem.SsoDataPassword(x) })
                    .ToList();
            }
            UserList.ItemsSource = items;
        }

        public int Count => items.Count;

        public string SelectedUserName { get; private set; } = string.Empty;

        public string SelectedPassword { get; private set; } = string.Empty;

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            if (UserList.SelectedItem is not UserListItem item)
            {
                return;
            }
            SelectedUserName = item.Name;
            SelectedPassword = item.Password ?? string.Empty;
            DialogResult = true;
        }
    }
}
