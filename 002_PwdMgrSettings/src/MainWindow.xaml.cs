/*
 * Runs the main settings window. The constructor builds one instance of each settings page, and
 * MainFrame shows one of them at a time. The side menu, the status bar and the user menu are kept
 * in step with the shared SettingsCtrl singleton. When the window has loaded, InitializeUserData
 * loads the user data, hides the menus the settings turn off and picks a page. Menu clicks and
 * keyboard commands both pass through SelectedMainMenu, which asks the current page through
 * CanSwitchScreen before leaving it. Closing, logout and the sub-status button all read the
 * SettingsCtrl.ErrorStatus flags through ConfirmationOfApplicationTermination or
 * ReAuthenticationAndSave, and either may open a modal ReAuthWindow.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages;
using PwdMgrSettings.Properties;
using PwdMgrSettings.Themes;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WrapForCS;

namespace PwdMgrSettings
{
    public partial class MainWindow : Window
    {
        private ShadowFrame shadowFrame;
        /// <summary>
        /// One page object per menu entry. Each is created once in the constructor and reused on
        /// every switch. Every dispatcher below picks the target by comparing selectedPage with
        /// these references.
        /// </summary>
        private ManagedSsoPage pageOneGateSso;
        private SsoWebPage pageSsoWeb;
        private SsoWinAppPage pageSsoAppWin;
        private SsoMobileAppPage pageSsoAppMobile;
        private SsoMacAppPage pageSsoAppMac;
        private DesktopSsoPage pageDesktopSso;
        /// <summary>
        /// The page shown in MainFrame. It is null until the first selection, and is then always
        /// one of the page fields above.
        /// </summary>
        private Page selectedPage;
        /// <summary>
        /// The owning application. Its status event is paused and resumed around the
        /// re-authentication dialog.
        /// </summary>
        private App mainApp;

        public MainWindow(App app)
        {
            this.mainApp = app;

            InitializeComponent();

            // Stores this instance in the static window field, so the static helpers (GetWindow,
            // SetWindowState, ActivateWindow) can reach it without holding a reference.
            MainWindow.SetWindow(this);

            // The shadow frame is built from this window. Its SHADOW_THICKNESS is also added to
            // the size limits used when maximising.
            this.shadowFrame = new ShadowFrame(this);
            this.pageOneGateSso = new ManagedSsoPage();
            this.pageSsoWeb = new SsoWebPage();
            this.pageSsoAppWin = new SsoWinAppPage();
            this.pageSsoAppMobile = new SsoMobileAppPage();
            this.pageSsoAppMac = new SsoMacAppPage();
            this.pageDesktopSso = new DesktopSsoPage();

            // Loading user data waits for the Loaded event instead of running in the constructor.
            this.Loaded += (new RoutedEventHandler(this.Window_OnLoaded));
            // A Closing handler can veto the close, which lets the termination check keep the
            // window open.
            this.Closing += (new System.ComponentModel.CancelEventHandler(this.Window_OnClosing));

            this.UserMenuCtrl.OnClickUserMenuEvent += (new UserMenu.UserMenuEventHandler(this.OnClickUserMenu));

            // Alt+letter gestures select a menu page or act on the selected item. Escape (cancel)
            // and Delete (remove) use no modifier. Each gesture is added to a static RoutedCommand
            // shared by all instances.
            MainWindow.CommandOneGateSso.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Alt));
            MainWindow.CommandWebSso.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Alt));
            MainWindow.CommandAppSso.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Alt));
            MainWindow.CommandMobileSso.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Alt));
            MainWindow.CommandMacSso.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt));
            MainWindow.CommandDesktopSso.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Alt));
            MainWindow.CommandCancel.InputGestures.Add(new KeyGesture(Key.Escape));
            MainWindow.CommandNewSsoSetting.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Alt));
            MainWindow.CommandToggleEnabledSsoSetting.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Alt));
            MainWindow.CommandEditSsoSetting.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Alt));
            MainWindow.CommandDeleteSsoSetting.InputGestures.Add(new KeyGesture(Key.Delete));
        }

        private void Window_OnLoaded(object sender, EventArgs e)
        {
            // Registers the snackbar before the data load, so GetSnackbar returns it while
            // InitializeUserData runs.
            SetSnackbar(this.Snack);
            this.Activate();
            // false marks the first load, so no "user data updated" warning is shown.
            this.InitializeUserData(false);
        }

        private void Window_OnClosing(object sender, CancelEventArgs e)
        {
            // Returning without touching Cancel lets the close go ahead. A false answer sets
            // Cancel and keeps the window open.
            if (this.ConfirmationOfApplicationTermination())
                return;

            e.Cancel = true;
        }

        private void OnClickSubStatus(object sender, EventArgs e)
        {
            // Handles the status-bar sub-status button. Nothing happens while the current page
            // refuses to be left.
            if (!this.CanSwitchScreen())
                return;

            this.ReAuthenticationAndSave();
        }

        /// <summary>
        /// Chooses the dialog mode from the error flags: a session error means re-authenticate and
        /// save, a connection error means save only. A session error wins if both flags are set.
        /// With neither flag it returns false at once and shows no message. It returns true only
        /// when the dialog reports success.
        /// </summary>
        private bool ReAuthenticationAndSave()
        {
            SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
            ReAuthWindow.CMD_TYPE auth = ReAuthWindow.CMD_TYPE.UNKNOWN;
            if (settings.ErrorStatus.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.SessionError))
            {
                auth = ReAuthWindow.CMD_TYPE.AUTH_AND_SAVE;
            }
            else if (settings.ErrorStatus.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.ConnectionError))
            {
                auth = ReAuthWindow.CMD_TYPE.SAVE_ONLY;
            }
            else
            {
                return false;
            }

            // The status event is paused for as long as the modal dialog runs. The finally block
            // restarts it even if the dialog throws.
            this.mainApp.StopOneGateStatusEvent();
            try
            {
                ReAuthWindow reAuthWindow = new ReAuthWindow(auth)
                {
                    Owner = this
                };

                // ShowDialog returns bool?. Only an explicit true counts as success; false and
                // null both fall through to the warning below.
                bool? retAuthWindow = reAuthWindow.ShowDialog();
                if (retAuthWindow == true)
                {
                    this.Snack.ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                    return true;
                }
            }
            catch
            {
            }
            finally
            {
                this.mainApp.StartOneGateStatusEvent();
            }

            // Reached when the dialog is cancelled or fails, and also when constructing or showing
            // it throws, because the catch swallows the exception.
            this.Snack.ShowWarningMessage(Properties.Resources.RcStrErrorMsgFailedToSaveData);

            return false;
        }

        /// <summary>
        /// Reloads every user data category, then rebuilds the menu, the status bar, the user icon
        /// and the page. The window is disabled during the reload and enabled again at the end.
        /// When reloadMessage is true, a warning first tells the user the data was updated.
        /// </summary>
        public void InitializeUserData(bool reloadMessage)
        {
            // Writes "reload" or an empty message under the initialising category, so the trace
            // shows which kind of load ran.
            Trace.WriteLine(reloadMessage ? "reload" : "", "Initializing user information");
            this.IsEnabled = false;

            if (reloadMessage)
            {
                this.Snack.ShowWarningMessage(Properties.Resources.RcStrMsgUserDataUpdated);
            }

            try
            {
                // Loads all categories at once (DATA_CATEGORY.ALL), unlike the narrower category
                // mask used when saving.
                SettingsCtrl.GetInstance().LoadOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ALL);
            }
            catch (UserSettingsCtrl.SecureStorageException ex)
            {
                // A secure storage failure shows an error box but does not end the method. The
                // menu, status and page are still set up below, and the window is enabled at the
                // end.
                Trace.WriteLine(ex.Message, Properties.Resources.RcStrErrorLoadSecureStorage);
                MsgBoxWindow.ShowErrorMessage(this, Properties.Resources.RcStrErrorLoadSecureStorage);
            }
            catch (Exception ex2)
            {
                // Any other failure ends the refresh early. IsEnabled is restored here because the
                // last line of the method is skipped.
                Trace.WriteLine(ex2.Message, "Failed to call LoadOneGateUserData.");
                MsgBoxWindow.ShowErrorMessage(this, ex2.Message);
                this.IsEnabled = true;
                return;
            }

            this.ChangeMenuVisible();

            // An offline login gets a persistent warning in the status area with no sub-status
            // button.
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                this.SetStatusMessage(
                    true,
                    MessageBoxImage.Warning,
                    Properties.Resources.RcStrStatusMsgOfflineLogin,
                    Properties.Resources.RcStrStatusMsgOfflineLoginHelp,
                    MainWindow.SUB_STATUS.NONE);
            }

            // The managed page is re-initialised directly. Any other page is told to reload by
            // raising its Loaded event again. On the first load no page is selected, so the
            // managed menu entry is selected.
            if (this.selectedPage == this.pageOneGateSso)
            {
                this.pageOneGateSso.InitPage();
            }
            else if (this.selectedPage != null)
            {
                this.selectedPage.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
            }
            else
            {
                // selectedPage is still null here, so SelectedMainMenu passes its same-page check,
                // and CanSwitchScreen returns true for a null page.
                this.SelectedMainMenu(this.MainMenuOneGateSso, null);
            }

            this.ChangeUserStatusIcon();
            this.IsEnabled = true;
        }

        /// <summary>
        /// When show is false, the whole area is collapsed and text, tooltip and icon are cleared;
        /// the other arguments are ignored. When show is true, substatus decides whether the
        /// sub-status button appears and which text and tooltip it carries.
        /// </summary>
        public void SetStatusMessage(bool show, MessageBoxImage icon, string message, string help, MainWindow.SUB_STATUS substatus)
        {
            if (!show)
            {
                this.AppStatusMessageArea.Visibility = Visibility.Collapsed;
                this.AppSubStatusButton.Visibility = Visibility.Collapsed;
                this.AppStatusMessage.ToolTip = string.Empty;
                this.AppStatusMessage.Text = string.Empty;
                this.AppStatusIcon.Source = null;
            }
            else
            {
                this.AppStatusMessageArea.Visibility = Visibility.Visible;
                if (substatus == MainWindow.SUB_STATUS.SAVE_AGAIN)
                {
                    // SAVE_AGAIN and RE_AUTH both show the button but give it different text.
                    // OnClickSubStatus handles the click the same way in both cases.
                    this.AppSubStatusButton.Visibility = Visibility.Visible;
                    this.AppSubStatusMessage.Text = Properties.Resources.RcStrStatusMsgSaveAgain;
                    this.AppSubStatusMessage.ToolTip = Properties.Resources.RcStrStatusMsgSaveAgainHelp;
                }
                else if (substatus == MainWindow.SUB_STATUS.RE_AUTH)
                {
                    this.AppSubStatusButton.Visibility = Visibility.Visible;
                    this.AppSubStatusMessage.Text = Properties.Resources.RcStrStatusMsgReAuthenticationRequired;
                    this.AppSubStatusMessage.ToolTip = Properties.Resources.RcStrStatusMsgReAuthenticationRequiredHelp;
                }
                else
                {
                    // NONE hides the button but leaves the text from any earlier sub-status in
                    // place.
                    this.AppSubStatusButton.Visibility = Visibility.Collapsed;
                }

                this.AppStatusMessage.Text = message;
                this.AppStatusMessage.ToolTip = help;
                // The icon image comes from StaticImages, based on the MessageBoxImage kind passed
                // in.
                this.AppStatusIcon.Source = StaticImages.GetIcon(icon);
            }
        }

        public static void SetMainWindowStatus()
        {
            // Static so it can be called from any thread. Invoke runs the work on the UI
            // dispatcher synchronously, and it does nothing if the application's main window is
            // not a MainWindow.
            Application.Current.Dispatcher.Invoke(
                new Action(() => {
                    MainWindow window = Application.Current.MainWindow as MainWindow;

                    if (window != null)
                    {
                        // Order of precedence: offline login first, then an upload error, then a
                        // session error alone. If none applies, the status area is hidden.
                        if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
                        {
                            window.SetStatusMessage(
                                true,
                                MessageBoxImage.Warning,
                                Properties.Resources.RcStrStatusMsgOfflineLogin,
                                Properties.Resources.RcStrStatusMsgOfflineLoginHelp,
                                MainWindow.SUB_STATUS.NONE);
                        }
                        else if (SettingsCtrl.GetInstance().ErrorStatus.HasUploadError())
                        {
                            // The sub-status mirrors ReAuthenticationAndSave's choice. An upload
                            // error with a session error gives RE_AUTH. An upload error with only
                            // a connection error gives SAVE_AGAIN. A session error wins if both
                            // are set. An upload error with neither flag shows the message with no
                            // button.
                            MainWindow.SUB_STATUS substatus = MainWindow.SUB_STATUS.NONE;
                            if (SettingsCtrl.GetInstance().ErrorStatus.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.SessionError))
                            {
                                substatus = MainWindow.SUB_STATUS.RE_AUTH;
                            }
                            else if (SettingsCtrl.GetInstance().ErrorStatus.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.ConnectionError))
                            {
                                substatus = MainWindow.SUB_STATUS.SAVE_AGAIN;
                            }
                            else
                            {
                                substatus = MainWindow.SUB_STATUS.NONE;
                            }

                            window.SetStatusMessage(
                                true,
                                MessageBoxImage.Warning,
                                Properties.Resources.RcStrStatusMsgSaveError,
                                Properties.Resources.RcStrStatusMsgSaveErrorHelp,
                                substatus);
                        }
                        else if (SettingsCtrl.GetInstance().ErrorStatus.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.SessionError))
                        {
                            window.SetStatusMessage(
                                true,
                                MessageBoxImage.Warning,
                                Properties.Resources.RcStrStatusMsgInvalidSession,
                                null,
                                MainWindow.SUB_STATUS.RE_AUTH);
                        }
                        else
                        {
                            // Hides the area. The icon argument is not used when show is false.
                            window.SetStatusMessage(
                                false, MessageBoxImage.Information, null, null, MainWindow.SUB_STATUS.NONE
                            );
                        }
                    }
                }));
        }

        /// <summary>
        /// Runs the save on a worker thread. Every UI update is marshalled back through
        /// Dispatcher.Invoke, because the snackbar and message boxes belong to the UI thread.
        /// </summary>
        private async Task SavePersonalData()
        {
            await Task.Run(new Action(() =>
            {
                try
                {
                    SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
                    if (!settings.EnablePersonalSso)
                    {
                        // Throwing inside the task sends the disabled case to the general catch
                        // below, which shows it as a failed save.
                        throw new System.Exception("Personal single sign-on is not allowed.");
                    }

                    // Web and app SSO categories are always included. The OS SSO flag is OR-ed in
                    // only when desktop SSO is enabled.
                    UserSettingsCtrl.DATA_CATEGORY category = UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO | UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO;
                    if (settings.EnableDesktopSso)
                    {
                        category |= UserSettingsCtrl.DATA_CATEGORY.ONEGATE_OS_SSO;
                    }

                    settings.SaveOneGateUserData(category);
                    // Reloads exactly the categories that were just saved.
                    settings.LoadOneGateUserData(category);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Snack.ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                    }));
                }
                catch (SnackErrorException ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Snack.ShowMessage(ex.Message, ex.icon);
                    }));
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorMsgFailedToSaveData, ex.Message);
                    }));
                }
            }));
        }

        private void Mouse_OnDown(object sender, MouseButtonEventArgs e)
        {
            // The window has its own title bar. A single left press drags the window, and a double
            // click toggles maximise the same way as the maximise button.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (e.ClickCount == 1)
                {
                    this.DragMove();
                }
                else if (e.ClickCount == 2)
                {
                    this.WindowSizeControl(sender, e);
                }
            }
        }

        private void Button_OnClose(object sender, RoutedEventArgs e)
        {
            // Closing goes through Window_OnClosing, so the same termination check applies here.
            this.Close();
        }

        private void Button_OnMinimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Button_OnMaximize(object sender, RoutedEventArgs e)
        {
            this.WindowSizeControl(sender, e);
        }

        private void WindowSizeControl(object sender, RoutedEventArgs e)
        {
            // Restoring leaves MaxWidth and MaxHeight at the values set by the last maximise.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                // Before maximising, the size limits are set to the work area plus the shadow
                // border. For example, a work area 1920 wide gives a MaxWidth of 1920 +
                // SHADOW_THICKNESS, so the maximised window stays within the work area apart from
                // the border.
                this.MaxWidth = SystemParameters.WorkArea.Width + ShadowFrame.SHADOW_THICKNESS;
                this.MaxHeight = SystemParameters.WorkArea.Height + ShadowFrame.SHADOW_THICKNESS;
                this.WindowState = WindowState.Maximized;
            }
        }

        private void ChangeMenuVisible()
        {
            // The personal section is shown only when personal SSO is enabled and at least one of
            // autofill or desktop SSO is enabled. Inside it, the web, Windows and mobile entries
            // follow the autofill setting, and the desktop panel follows the desktop setting.
            SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
            bool? showPersonalSso = new bool?(false);
            if (settings.EnablePersonalSso)
            {
                if (settings.EnableAutofillSso || settings.EnableDesktopSso)
                {
                    showPersonalSso = new bool?(true);
                }
            }
            // Example: personal on, autofill off, desktop on shows the section with only the
            // desktop panel. Personal off hides the whole section, and the inner items keep
            // whatever visibility they had.
            if (showPersonalSso.GetValueOrDefault())
            {
                this.MainMenuPersonalSsoView.Visibility = Visibility.Visible;
                this.MainMenuPersonalSsoWeb.Visibility = settings.EnableAutofillSso ? Visibility.Visible : Visibility.Collapsed;
                this.MainMenuPersonalSsoAppWin.Visibility = settings.EnableAutofillSso ? Visibility.Visible : Visibility.Collapsed;
                this.MainMenuPersonalSsoAppMobile.Visibility = settings.EnableAutofillSso ? Visibility.Visible : Visibility.Collapsed;

                this.MainMenuPersonalSsoDesktopPanel.Visibility = settings.EnableDesktopSso ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.MainMenuPersonalSsoView.Visibility = Visibility.Collapsed;
            }
        }

        private void SelectedMainMenu(object sender, RoutedEventArgs e)
        {
            // Click handler for every main menu button. It is also called directly from
            // InitializeUserData, and indirectly by the shortcut commands, which raise Click on a
            // button.
            MainMenuButton button = sender as MainMenuButton;

            Page selectPage = null;

            if (button == this.MainMenuOneGateSso)
            {
                selectPage = this.pageOneGateSso;
            }
            else if (button == this.MainMenuPersonalSsoWeb)
            {
                selectPage = this.pageSsoWeb;
            }
            else if (button == this.MainMenuPersonalSsoAppWin)
            {
                selectPage = this.pageSsoAppWin;
            }
            else if (button == this.MainMenuPersonalSsoAppMobile)
            {
                selectPage = this.pageSsoAppMobile;
            }
            else if (button == this.MainMenuPersonalSsoDesktop)
            {
                selectPage = this.pageDesktopSso;
            }
            else if (button == this.MainMenuPersonalSsoAppMac)
            {
                selectPage = this.pageSsoAppMac;
            }

            // Clicking the page that is already shown does nothing, and so does not re-check
            // CanSwitchScreen.
            if (this.selectedPage == selectPage)
            {
                return;
            }

            // If the current page refuses to be left, the method returns before any selection
            // state changes, so the highlight stays on the old button.
            if (!this.CanSwitchScreen())
            {
                return;
            }

            // Clears IsSelected on every button except the clicked one, so exactly one stays
            // highlighted.
            if (button != this.MainMenuOneGateSso)
            {
                this.MainMenuOneGateSso.IsSelected = false;
            }
            if (button != this.MainMenuPersonalSsoWeb)
            {
                this.MainMenuPersonalSsoWeb.IsSelected = false;
            }
            if (button != this.MainMenuPersonalSsoAppWin)
            {
                this.MainMenuPersonalSsoAppWin.IsSelected = false;
            }
            if (button != this.MainMenuPersonalSsoAppMobile)
            {
                this.MainMenuPersonalSsoAppMobile.IsSelected = false;
            }
            if (button != this.MainMenuPersonalSsoDesktop)
            {
                this.MainMenuPersonalSsoDesktop.IsSelected = false;
            }
            if (button != this.MainMenuPersonalSsoAppMac)
            {
                this.MainMenuPersonalSsoAppMac.IsSelected = false;
            }

            this.selectedPage = null;

            button.IsSelected = true;
            this.selectedPage = selectPage;

            // Navigates to the cached page instance built in the constructor, not a new one.
            this.MainFrame.Navigate(this.selectedPage);
        }

        private void OnClickUserMenu(object sender, RoutedEventArgs e)
        {
            // Works out which user menu item was clicked by comparing the sender with the items of
            // UserMenuCtrl.
            if (sender == this.UserMenuCtrl.UserMenuVersion)
            {
                VerWindow verWindow = new VerWindow();
                verWindow.Owner = this;
                verWindow.ShowDialog();
            }
            else if (sender == this.UserMenuCtrl.UserMenuEnvSettings)
            {
                this.SetEnvironmentSettings();
            }
            else if (sender == this.UserMenuCtrl.UserMenuLogout)
            {
                // Logout uses the same confirmation as closing the window.
                if (!this.ConfirmationOfApplicationTermination())
                {
                    return;
                }

                OneGateCtrlWrap.Logout();

                // The force-shutdown flag makes the next confirmation return true at once. The
                // Close below therefore does not ask the user a second time.
                SettingsCtrl.GetInstance().ErrorStatus.SetForceShutdown();

                this.Close();
            }
            else if (sender == this.UserMenuCtrl.UserMenuBackupPersonalSettings)
            {
                PersonalAppBackupWindow backupWindow = new PersonalAppBackupWindow();
                bool? retWindow = backupWindow.ShowDialog();
                if (retWindow == true)
                {
                    MsgBoxWindow.ShowSimpleMessageBox(this, Properties.Resources.RcStrMsgPersonalSettingsBackupSucceeded);
                }
            }
            else if (sender == this.UserMenuCtrl.UserMenuRestorePersonalSettings)
            {
                PersonalAppRestoreWindow restoreWindow = new PersonalAppRestoreWindow();
                bool? retWindow = restoreWindow.ShowDialog();
                if (retWindow == true)
                {
                    MsgBoxWindow.ShowSimpleMessageBox(this, Properties.Resources.RcStrMsgPersonalSettingsRestoreSucceeded);
                    // After a successful restore, the current page's content is refreshed.
                    this.MainFrame.Refresh();
                }
            }
            else if (sender == this.UserMenuCtrl.UserMenuChangePassword)
            {
                OneGatePwdChangeWindow pwdChangeWindow = new OneGatePwdChangeWindow(this);
                // The password dialog reports through a MessageBoxResult. Only OK is treated as a
                // successful change.
                MessageBoxResult ret = pwdChangeWindow.DoModal(this);
                if (ret == MessageBoxResult.OK)
                {
                    this.Snack.ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                }
            }
        }

        /// <summary>
        /// Asks the current personal SSO page whether it may be left. The managed page, or no page
        /// at all, always allows it.
        /// </summary>
        private bool CanSwitchScreen()
        {
            if (this.selectedPage == this.pageSsoWeb)
            {
                return this.pageSsoWeb.CanLeave();
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                return this.pageSsoAppWin.CanLeave();
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                return this.pageSsoAppMobile.CanLeave();
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                return this.pageSsoAppMac.CanLeave();
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                return this.pageDesktopSso.CanLeave();
            }

            return true;
        }

        /// <summary>
        /// True only when a personal SSO page says it is editing. The managed page, or no page,
        /// counts as not editing.
        /// </summary>
        private bool IsEditingScreen()
        {
            if (this.selectedPage == this.pageSsoWeb)
            {
                return this.pageSsoWeb.IsEditing();
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                return this.pageSsoAppWin.IsEditing();
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                return this.pageSsoAppMobile.IsEditing();
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                return this.pageSsoAppMac.IsEditing();
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                return this.pageDesktopSso.IsEditing();
            }

            return false;
        }

        /// <summary>
        /// Returns true when the application may end. A forced shutdown passes at once. While a
        /// page is editing, only its CanLeave decides, and upload errors are not checked.
        /// Otherwise, an upload error asks the user first. With no upload error the answer is true.
        /// </summary>
        private bool ConfirmationOfApplicationTermination()
        {
            try
            {
                SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();

                if (settings.ErrorStatus.HasForceShutdown())
                {
                    return true;
                }

                if (this.IsEditingScreen())
                {
                    if (!this.CanSwitchScreen())
                    {
                        return false;
                    }
                }
                else if (settings.ErrorStatus.HasUploadError())
                {
                    // Yes tries the save again and allows closing only if it succeeds. No closes
                    // without saving. Any other answer keeps the window open.
                    MessageBoxResult ret = MsgBoxWindow.ShowShutdownConfirmMessageBox(this);

                    if (ret == MessageBoxResult.Yes)
                    {
                        if (this.ReAuthenticationAndSave())
                        {
                            return true;
                        }
                    }
                    else if (ret == MessageBoxResult.No)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch
            {
                // An exception while checking never blocks termination.
                return true;
            }

            return true;
        }

        private void SetEnvironmentSettings()
        {
            // The environment settings dialog is modal and owned by this window. Its result is not
            // used.
            EnvWindow envWindow = new EnvWindow
            {
                Owner = this
            };

            envWindow.ShowDialog();
        }

        private void ChangeUserStatusIcon()
        {
            try
            {
                SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
                // A logged-in user sees their name with a warning icon for an offline login, or an
                // OK icon otherwise. A logged-out state clears both.
                if (settings.IsLoggedIn)
                {
                    this.UserMenuCtrl.UserName = settings.OneGateUserName;
                    if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
                    {
                        this.UserMenuCtrl.UserStatusImageSource = StaticImages.WarningIconSource;
                    }
                    else
                    {
                        this.UserMenuCtrl.UserStatusImageSource = StaticImages.OkIconSource;
                    }
                }
                else
                {
                    this.UserMenuCtrl.UserName = string.Empty;
                    this.UserMenuCtrl.UserStatusImageSource = null;
                }
            }
            catch
            {
            }
        }

        private void CommandOneGateSsoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Shortcut handlers raise Click on the menu button, so the switch still goes through
            // SelectedMainMenu and its CanSwitchScreen check.
            this.MainMenuOneGateSso.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void CommandWebSsoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The shortcut is ignored when autofill SSO is disabled, the same setting
            // ChangeMenuVisible uses for this button's visibility.
            if (!SettingsCtrl.GetInstance().EnableAutofillSso)
            {
                return;
            }

            this.MainMenuPersonalSsoWeb.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void CommandAppSsoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!SettingsCtrl.GetInstance().EnableAutofillSso)
            {
                return;
            }

            this.MainMenuPersonalSsoAppWin.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void CommandMobileSsoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!SettingsCtrl.GetInstance().EnableAutofillSso)
            {
                return;
            }

            this.MainMenuPersonalSsoAppMobile.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void CommandMacSsoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The Mac page shortcut is also gated on the autofill setting.
            if (!SettingsCtrl.GetInstance().EnableAutofillSso)
            {
                return;
            }

            this.MainMenuPersonalSsoAppMac.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void CommandDesktopSsoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The desktop shortcut follows the desktop SSO setting, as the desktop panel does.
            if (!SettingsCtrl.GetInstance().EnableDesktopSso)
            {
                return;
            }

            this.MainMenuPersonalSsoDesktop.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void CommandNewSsoSettingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Item commands are ignored during an offline login. Otherwise they go to the page
            // being shown; with the managed page or no page selected, nothing happens.
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                return;
            }

            if (this.selectedPage == this.pageSsoWeb)
            {
                this.pageSsoWeb.CreateItem();
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                this.pageSsoAppWin.CreateItem();
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                this.pageSsoAppMobile.CreateItem();
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                this.pageSsoAppMac.CreateItem();
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                this.pageDesktopSso.CreateItem();
            }
        }

        private void CommandToggleEnabledSsoSettingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                return;
            }

            var focusedElement = FocusManager.GetFocusedElement(Application.Current.MainWindow);

            if (this.selectedPage == this.pageSsoWeb)
            {
                // Calls the page's toggle handler directly, passing the command's sender and a
                // newly built Click event args, as if its button had been clicked.
                this.pageSsoWeb.ToggleEnabledSelectedItem(sender, new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                this.pageSsoAppWin.ToggleEnabledSelectedItem(sender, new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                this.pageSsoAppMobile.ToggleEnabledSelectedItem(sender, new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                this.pageSsoAppMac.ToggleEnabledSelectedItem(sender, new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                this.pageDesktopSso.ToggleEnabledSelectedItem(sender, new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void CommandEditSsoSettingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                return;
            }

            if (this.selectedPage == this.pageSsoWeb)
            {
                this.pageSsoWeb.EditSelectedItem();
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                this.pageSsoAppWin.EditSelectedItem();
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                this.pageSsoAppMobile.EditSelectedItem();
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                this.pageSsoAppMac.EditSelectedItem();
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                this.pageDesktopSso.EditSelectedItem();
            }
        }

        private void CommandDeleteSsoSettingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                return;
            }

            if (this.selectedPage == this.pageSsoWeb)
            {
                this.pageSsoWeb.DeleteSelectedItem();
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                this.pageSsoAppWin.DeleteSelectedItem();
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                this.pageSsoAppMobile.DeleteSelectedItem();
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                this.pageSsoAppMac.DeleteSelectedItem();
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                this.pageDesktopSso.DeleteSelectedItem();
            }
        }

        private void CommandCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Cancel is not gated on offline login, unlike the item commands above. It is
            // forwarded to the current personal page only.
            if (this.selectedPage == this.pageSsoWeb)
            {
                this.pageSsoWeb.CommandCancelExecuted();
            }
            else if (this.selectedPage == this.pageSsoAppWin)
            {
                this.pageSsoAppWin.CommandCancelExecuted();
            }
            else if (this.selectedPage == this.pageSsoAppMobile)
            {
                this.pageSsoAppMobile.CommandCancelExecuted();
            }
            else if (this.selectedPage == this.pageSsoAppMac)
            {
                this.pageSsoAppMac.CommandCancelExecuted();
            }
            else if (this.selectedPage == this.pageDesktopSso)
            {
                this.pageDesktopSso.CommandCancelExecuted();
            }
        }

        /// <summary>
        /// Public entry point to ReAuthenticationAndSave for other classes. The true/false result
        /// is not passed on.
        /// </summary>
        public void ExecReAuthenticationAndSave()
        {
            this.ReAuthenticationAndSave();
        }

        private static void SetWindow(Window w)
        {
            // One static slot holds the most recently constructed window.
            MainWindow.window = w;
        }

        public static Window GetWindow() { return MainWindow.window; }

        public static WindowState GetWindowState()
        {
            return MainWindow.window.WindowState;
        }

        public static void SetWindowState(WindowState state)
        {
            // Before any MainWindow has been constructed, the slot is null and the call does
            // nothing.
            if (MainWindow.window == null)
            {
                return;
            }
            MainWindow.window.WindowState = state;
        }

        public static void ActivateWindow()
        {
            MainWindow.window.Activate();
        }

        /// <summary>
        /// Called from Window_OnLoaded, so GetSnackbar returns null until the window has loaded.
        /// </summary>
        public static void SetSnackbar(Snackbar s)
        {
            MainWindow.snackbar = s;
        }

        public static Snackbar GetSnackbar() { return MainWindow.snackbar; }

        /// <summary>
        /// Static commands shared by every instance. Their key gestures are added in the
        /// constructor, and the Executed handlers above act on them.
        /// </summary>
        public static RoutedCommand CommandOneGateSso = new RoutedCommand();
        public static RoutedCommand CommandWebSso = new RoutedCommand();
        public static RoutedCommand CommandAppSso = new RoutedCommand();
        public static RoutedCommand CommandMobileSso = new RoutedCommand();
        public static RoutedCommand CommandMacSso = new RoutedCommand();
        public static RoutedCommand CommandDesktopSso = new RoutedCommand();
        public static RoutedCommand CommandNewSsoSetting = new RoutedCommand();
        public static RoutedCommand CommandToggleEnabledSsoSetting = new RoutedCommand();
        public static RoutedCommand CommandEditSsoSetting = new RoutedCommand();
        public static RoutedCommand CommandDeleteSsoSetting = new RoutedCommand();
        public static RoutedCommand CommandCancel = new RoutedCommand();

        private static Window window = null;
        private static Snackbar snackbar = null;

        /// <summary>
        /// Chooses the sub-status button that SetStatusMessage shows. NONE hides it. RE_AUTH and
        /// SAVE_AGAIN show it with different text.
        /// </summary>
        public enum SUB_STATUS
        {
            NONE = 0,
            RE_AUTH,
            SAVE_AGAIN,
        }
    }
}
