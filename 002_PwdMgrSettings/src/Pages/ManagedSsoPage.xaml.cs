/*
 * Builds the list of managed sign-on entries. InitPage reads web, app and Windows-account entries
 * from SettingsCtrl and turns each into a Row through one of three CreateRow overloads.
 * ApplyFilter then shows the rows whose status matches the filter combo box. A Row keeps its
 * source item, a status and two parameter lists, which the edit and reset buttons pass to
 * ChangeParams. ChangeParams writes changed values into the parameter objects of items held in
 * webItems or appItems and saves the whole list; the page is then read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoApp;
using PwdMgrSettings.Pages.SsoOs;
using PwdMgrSettings.Pages.SsoWeb;

namespace PwdMgrSettings.Pages
{
    /// <summary>
    /// The default page: the web, app and Windows-account sign-on entries that the administrator
    /// manages. The user may change the parameters the entries leave editable; the change is
    /// saved to OneGate.
    /// </summary>
    public partial class ManagedSsoPage : Page
    {
        /// <summary>
        /// These values double as FilterComboBox indexes: index 0 shows all rows, and 1 to 3 each
        /// select one status (see ApplyFilter).
        /// </summary>
        private enum ROW_STATUS
        {
            Working = 1,
            NeedToChangePwd = 2,
            Stop = 3,
        }

        /// <summary>
        /// One managed entry as the list shows it.
        /// </summary>
        private class Row
        {
            /// <summary>
            /// At most one of web and app is set; Windows-account rows have neither, so they get no
            /// URL, edit or reset actions.
            /// </summary>
            public SsoWebListItem web;
            public SsoAppListItem app;
            public ROW_STATUS status;
            public List<ParamChangeWindow.ParamItem> editable = new List<ParamChangeWindow.ParamItem>();
            public List<ParamChangeWindow.ParamItem> resetPwd = new List<ParamChangeWindow.ParamItem>();

            public string Name { get; set; }
            public string Comments { get; set; }
            public BitmapImage IconSource { get; set; }
            public BitmapImage StatusIcon => status == ROW_STATUS.Working ? null
                : status == ROW_STATUS.NeedToChangePwd ? StaticImages.GetWarningIcon() : StaticImages.GetErrorIcon();
            /// <summary>
            /// web is null for app and Windows-account rows, so the URL buttons are hidden for
            /// them.
            /// </summary>
            public Visibility OpenUrlVisibility => string.IsNullOrEmpty(web?.ssoData.url) ? Visibility.Collapsed : Visibility.Visible;
            public Visibility EditVisibility => editable.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            public Visibility ResetPwdVisibility => resetPwd.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Kept after InitPage because ChangeParams saves these whole lists back after one of their
        /// items has been changed in place.
        /// </summary>
        private List<SsoWebListItem> webItems = new List<SsoWebListItem>();
        private List<SsoAppListItem> appItems = new List<SsoAppListItem>();
        private List<Row> rows = new List<Row>();

        public ManagedSsoPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InitPage();
        }

        /// <summary>
        /// Reads the managed entries again. Web and app entries need autofill sign-on, Windows
        /// accounts need desktop sign-on, as in the main menu.
        /// </summary>
        public void InitPage()
        {
            SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
            settings.GetOneGateSsoWebData(out webItems);
            settings.GetOneGateSsoAppData(out appItems);
            settings.GetOneGateSsoDesktopData(out List<SsoOsListItem> desktopItems);

            // A new list on every call. A sign-on kind that is switched off simply adds no rows.
            rows = new List<Row>();
            if (settings.EnableAutofillSso)
            {
                rows.AddRange(webItems.Select(CreateRow));
                rows.AddRange(appItems.Select(CreateRow));
            }
            if (settings.EnableDesktopSso)
            {
                rows.AddRange(desktopItems.Select(CreateRow));
            }
            ApplyFilter();
        }

        private static Row CreateRow(SsoWebListItem item)
        {
            var row = new Row { web = item, Name = item.Name, Comments = item.Comments, IconSource = item.IconSource };
            // Default and DefaultAtLeastOneWorks count as working; NeedToChangePwd and
            // NeedToUpdate as needing a password; any other status stops the row.
            row.status = item.ssoData.GetParamStatus(false) switch
            {
                WebSsoData.EDIT_PARAM_STATUS.Default or WebSsoData.EDIT_PARAM_STATUS.DefaultAtLeastOneWorks => ROW_STATUS.Working,
                WebSsoData.EDIT_PARAM_STATUS.NeedToChangePwd or WebSsoData.EDIT_PARAM_STATUS.NeedToUpdate => ROW_STATUS.NeedToChangePwd,
                _ => ROW_STATUS.Stop,
            };
            item.ssoData.GetMenuSettings(out List<WebSsoData.SsoSettings> pwdList, out List<WebSsoData.SsoSettings> settingsList);
            // For each password setting, reset offers its first editable user password. Settings
            // that have none are skipped.
            row.resetPwd.AddRange(pwdList.Select(s => s.FindFirstEditableParamUserPassword()).Where(p => p != null).Select(p => new ParamChangeWindow.ParamItem(p)));
            foreach (WebSsoData.SsoSettings settings in settingsList)
            {
                settings.GetEditMenuParams(out List<WebSsoData.SsoSettings.Param> editable);
                row.editable.AddRange(editable.Select(p => new ParamChangeWindow.ParamItem(p)));
            }
            return row;
        }

        /// <summary>
        /// The same rules as the web entries: hidden parameters and read-only passwords are not
        /// offered; an entry stops when it is disabled and needs a password when an editable one
        /// is empty. Wait steps carry no value and take part in neither.
        /// </summary>
        private static Row CreateRow(SsoAppListItem item)
        {
            var row = new Row { app = item, Name = item.Name, Comments = item.Comments, IconSource = item.IconSource };
            // Wait steps are dropped once here, so they count toward neither the editable list nor
            // the status.
            var steps = item.ssoData.param.Where(p => p.action != (int)SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_WAIT).ToList();
            var shown = steps
                .Where(p => p.permission != AppSsoData.PARAM_PERMISSION.HIDE)
                .Where(p => !(p.permission == AppSsoData.PARAM_PERMISSION.READ_ONLY && p.encrypted))
                .ToList();
            // Editing is offered only if at least one shown step is client-editable. All shown
            // steps are then passed on, read-only ones included; those are filtered out again when
            // saving.
            if (shown.Any(p => p.permission == AppSsoData.PARAM_PERMISSION.CLIENT_READ))
            {
                row.editable.AddRange(shown.Select(p => new ParamChangeWindow.ParamItem(p)));
            }
            // A disabled entry is stopped regardless of its steps. Otherwise, an empty
            // client-editable step, hidden ones included, means a password is needed. Example: an
            // enabled entry with one CLIENT_READ step whose value is empty gets NeedToChangePwd.
            row.status = !item.ssoData.enabled ? ROW_STATUS.Stop
                : steps.Any(p => p.permission == AppSsoData.PARAM_PERMISSION.CLIENT_READ && p.value.IsEmpty()) ? ROW_STATUS.NeedToChangePwd
                : ROW_STATUS.Working;
            return row;
        }

        private static Row CreateRow(SsoOsListItem item)
        {
            var row = new Row { Name = item.Name, Comments = item.Comments, IconSource = item.IconSource };
            row.status = item.ssoData.GetParamStatus(false) switch
            {
                OsAccountData.EDIT_PARAM_STATUS.Default => ROW_STATUS.Working,
                OsAccountData.EDIT_PARAM_STATUS.NeedToChangePwd => ROW_STATUS.NeedToChangePwd,
                _ => ROW_STATUS.Stop,
            };
            return row;
        }

        private void ApplyFilter()
        {
            // Guards calls made before ManagedList exists, such as a filter change while the page
            // is still being built.
            if (ManagedList == null)
            {
                return;
            }
            int filter = FilterComboBox.SelectedIndex;
            // Index -1 (no selection) or 0 shows every row. ToList gives the list a new source
            // object each time.
            ManagedList.ItemsSource = rows.Where(r => filter <= 0 || (int)r.status == filter).ToList();
        }

        private void OnChangeFilter(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilter();
        }

        private void OnClickOpenUrl(object sender, RoutedEventArgs e)
        {
            // App and Windows-account rows have no web item, so this button does nothing for them.
            if ((sender as FrameworkElement)?.DataContext is Row row && row.web != null)
            {
                ProcessCtrl.OpenWebSite(row.web.ssoData.GetOpenUrl());
            }
        }

        private void OnClickCopyUrl(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is Row row && row.web != null)
            {
                try
                {
                    // Clipboard.SetText can throw if the clipboard is busy; the empty catch then
                    // drops both the copy and the message.
                    Clipboard.SetText(row.web.ssoData.GetOpenUrl());
                    MainWindow.GetSnackbar()?.ShowMessage(Properties.Resources.RcStrCopyUrl);
                }
                catch { }
            }
        }

        private void OnClickEditParameters(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is Row row)
            {
                ChangeParams(row, row.editable);
            }
        }

        /// <summary>
        /// Opens the editable password of each of the entry's settings.
        /// </summary>
        private void OnClickResetPwd(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is Row row)
            {
                ChangeParams(row, row.resetPwd);
            }
        }

        /// <summary>
        /// Opens the given parameters of the entry; changed values are written into the entry,
        /// the managed web or app list is saved and read again.
        /// </summary>
        private void ChangeParams(Row row, List<ParamChangeWindow.ParamItem> list)
        {
            var window = new ParamChangeWindow();
            // Cancel saves nothing and rebuilds the page from the settings store.
            if (window.DoModal(Window.GetWindow(this), row.Name, row.Comments, list) != MessageBoxResult.OK)
            {
                InitPage();
                return;
            }

            // Only writable values that were changed count. If there are none, nothing is saved
            // and the page stays as it is.
            var changed = window.GetResultData().Where(p => !p.IsReadOnly && p.IsChanged()).ToList();
            if (changed.Count == 0)
            {
                return;
            }
            // Each ParamItem holds either a web or an app parameter. Its value is set in place,
            // which changes the item inside webItems or appItems.
            foreach (var item in changed)
            {
                (item.web_param?.value ?? item.app_param.value).SetText(item.Value);
            }

            SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
            try
            {
                // row.web decides which list is saved. Windows-account rows never get this far,
                // because their lists are empty.
                if (row.web != null)
                {
                    settings.SetOneGateSsoWebData(webItems);
                    settings.SaveOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO);
                    // Read back straight after saving, so that InitPage below works from what was
                    // stored.
                    settings.LoadOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO);
                }
                else
                {
                    settings.SetOneGateSsoAppData(appItems);
                    settings.SaveOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO);
                    settings.LoadOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO);
                }
                MainWindow.GetSnackbar()?.ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
            }
            catch (SnackErrorException ex)
            {
                // Errors meant for the snackbar are shown there; any other failure opens an error
                // message box.
                MainWindow.GetSnackbar()?.ShowMessage(ex.Message, ex.icon);
            }
            catch (Exception ex)
            {
                MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorMsgFailedToSaveData, ex.Message);
            }
            // Runs after success and after failure, so in both cases the list is rebuilt from
            // freshly read data.
            InitPage();
        }
    }
}
