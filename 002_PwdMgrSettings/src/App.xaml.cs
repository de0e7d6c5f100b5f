/*
 * Starts the settings app. Application_Startup prepares the app data, then calls
 * CheckOneGateStatus every five seconds until the user is signed in, and only then creates and
 * shows MainWindow. Closing that window shuts the app down. After that, a DispatcherTimer repeats
 * the check at the same interval. Each tick stops the timer first and restarts it only for
 * statuses that keep the app running. Logout, a change of user and a change of login method end
 * the app through ShutdownWithMessage, which sets the forced-shutdown flag before calling
 * Shutdown.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PwdMgrSettings.Data;
using WrapForCS;
using SESSION_STATUS = PwdMgrSettings.Data.SettingsCtrl.Instance.SESSION_STATUS;

namespace PwdMgrSettings
{
    /// <summary>
    /// Waits until a OneGate user is signed in, shows the main window and then checks the sign-in
    /// status periodically.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared by the startup wait loop and the timer, so both poll at the same rate.
        /// </summary>
        private static readonly TimeSpan STATUS_CHECK_INTERVAL = TimeSpan.FromSeconds(5);

        private readonly DispatcherTimer statusTimer = new DispatcherTimer { Interval = STATUS_CHECK_INTERVAL };

        public App()
        {
            DebugCtrl.InitDebugLogger();
            // Subscribed once here. Start and Stop only switch the timer on and off, so the
            // handler is never attached twice.
            statusTimer.Tick += OnOneGateStatusEvent;
        }

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            Trace.WriteLine("--- Application_Startup ---");

            SettingsCtrl.Instance settings = SettingsCtrl.GetInstance();
            settings.InitAppData();

            // There is no timeout: if the user never signs in, no window is shown. Task.Delay is
            // awaited, so the UI thread stays free between checks.
            while (true)
            {
                settings.CheckOneGateStatus();
                if (settings.IsLoggedIn)
                {
                    break;
                }
                await Task.Delay(STATUS_CHECK_INTERVAL);
            }

            var window = new MainWindow(this);
            MainWindow = window;
            window.Closed += (s, a) => Shutdown();
            window.Show();

            // The timer starts only after a window exists, because the tick handler works on
            // MainWindow.
            StartOneGateStatusEvent();
        }

        public void StartOneGateStatusEvent()
        {
            statusTimer.Start();
        }

        public void StopOneGateStatusEvent()
        {
            statusTimer.Stop();
        }

        private void OnOneGateStatusEvent(object sender, EventArgs e)
        {
            // Stopped before the check so that no tick can fire while a check or a message box is
            // still running.
            StopOneGateStatusEvent();

            SESSION_STATUS status = SettingsCtrl.GetInstance().CheckOneGateStatus();
            switch (status)
            {
                case SESSION_STATUS.DATA_UPDATED:
                    (MainWindow as MainWindow)?.InitializeUserData(true);
                    break;
                case SESSION_STATUS.INVALID_SESSION:
                    PwdMgrSettings.MainWindow.SetMainWindowStatus();
                    break;
                case SESSION_STATUS.LOGGED_OUT:
                    ShutdownWithMessage(PwdMgrSettings.Properties.Resources.RcStrShutdownMsgLogout);
                    // Returning here skips the restart at the end, so no further checks run while
                    // the app closes.
                    return;
                case SESSION_STATUS.CHANGE_USER:
                    ShutdownWithMessage(PwdMgrSettings.Properties.Resources.RcStrShutdownMsgChangeUser);
                    return;
                case SESSION_STATUS.CHANGE_LOGIN_METHOD:
                    ShutdownWithMessage(PwdMgrSettings.Properties.Resources.RcStrShutdownMsgChangeLoginMethod);
                    return;
            }

            // Reached for DATA_UPDATED, INVALID_SESSION and any status the switch does not name,
            // so polling resumes.
            StartOneGateStatusEvent();
        }

        /// <summary>
        /// The session has ended or changed: tells the user, and closes without the save prompt.
        /// </summary>
        private void ShutdownWithMessage(string message)
        {
            Trace.WriteLine(message, "Shutdown");
            MsgBoxWindow.ShowMessageBox(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Warning);
            // Set before Shutdown so that the shutdown path already sees the forced flag.
            SettingsCtrl.GetInstance().ErrorStatus.SetForceShutdown();
            Shutdown();
        }
    }
}
