/*
 * Bootstrapper application entry point. Run creates the shared Model, then checks a named mutex
 * against a second instance and rejects unsupported systems. It then starts detection and shows
 * the full or passive window for the display mode before running the dispatcher loop. When that
 * loop ends, the engine quits with Model.Result; any exception quits with the install-failure code
 * instead. Pages reach the model and main window through the static members here.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace PwdMgrBA
{
	public class PwdMgrBA : BootstrapperApplication
	{
		/// <summary>
		/// Fixed name shared by every launch of this bundle, so a second launch finds the first
		/// one's mutex.
		/// </summary>
		private static string BundleMutexString = "PwdMgrBA_{2A2BC4DB-3B8A-4B1B-9562-08D59D5FF2AB}";

		private Mutex Mutex;
		public static Model               Model         { get; set; }
        public static MainWindow          mainWindow;
        public static PassiveWindow       passiveWindow;
        public static Dispatcher          Dispatcher    { get; set; }

        protected override void Run()
        {
            try
            {
                // Created first because CreateMutex reads DisableMutex and may store Result.
                Model = new Model(this);

                // A refused mutex quits with 1618, the same value CreateMutex stores in
                // Model.Result.
                if (!CreateMutex())
                {
                    Engine.Quit(1618);
                    return;
                }

                if (IsSupportOS() == false)
                {
                    Engine.Quit(1603);
                    return;
                }

                // This thread owns the windows created below and runs their messages in
                // Dispatcher.Run.
                Dispatcher = Dispatcher.CurrentDispatcher;

                ViewModel viewModel = new ViewModel();

                Engine.Log(LogLevel.Verbose, "\tRunning mode = " + this.Command.Action.ToString());
                // Detection reports back through engine events while the dispatcher loop runs.
                this.Engine.Detect();

                // Other display modes create no window, but Dispatcher.Run still blocks until the
                // dispatcher is shut down.
                if (this.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
                {
                    Engine.Log(LogLevel.Verbose, "Creating a UI.");
                    mainWindow = new MainWindow(viewModel);
                    mainWindow.Show();
                }
                else if (this.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive)
                {
                    Engine.Log(LogLevel.Verbose, "Creating a passive UI.");
                    passiveWindow = new PassiveWindow(viewModel);
                    passiveWindow.Show();
                }
                // Blocks until the dispatcher is shut down; Model.Result at that moment becomes
                // the exit code.
                Dispatcher.Run();

                Engine.Quit(Model.Result);
                // Mutex stays null when CreateMutex skipped it, so release happens only when this
                // process took ownership.
                if (Mutex != null)
                {
                    Mutex.ReleaseMutex();
                    Mutex.Close();
                }
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Verbose, "Exception: " + e.Message + " hr: " + e.HResult);
                Engine.Quit((int)Model.MsiResult.ERROR_INSTALL_FAILURE);
            }
        }

        /// <summary>
        /// With DisableMutex, or an upgrade-related uninstall, this returns true without touching
        /// the mutex, so that run proceeds even while another instance holds it.
        /// </summary>
        bool CreateMutex()
        {
            if (Model.DisableMutex)
            {
                return true;
            }

            if (this.Command.Relation == RelationType.Upgrade)
            {
                if (this.Command.Action == LaunchAction.Uninstall)
                {
                    return true;
                }
            }

            try
            {
                Mutex = new Mutex(false, BundleMutexString);
                // Waits up to one second. A timeout sets the result to 1618, calls
                // Utility.WakeupWindow, and closes the unowned handle without releasing it.
                if (Mutex.WaitOne(1000, false) == false)
                {
                    Model.Result = 1618;
                    Engine.Log(LogLevel.Verbose, "already running.");
                    Utility.WakeupWindow();
                    Mutex.Close();
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Verbose, string.Format("exeption(mutex) : message = {0}", e.Message));
            }
            // An exception while creating or waiting also ends here with false, so Run quits with
            // 1618 as for a busy mutex.
            return false;
        }

        /// <summary>
        /// IsSupportOS
        /// </summary>
        /// <returns>judge result</returns>
        bool IsSupportOS()
		{
			try
			{
				string build = Utility.ReadRegValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuild", true, true) as string;
				int result;
                // A missing, empty or non-numeric CurrentBuild counts as unsupported.
                if(string.IsNullOrEmpty(build) || int.TryParse(build, out result) == false)
                {
                    Engine.Log(LogLevel.Error, string.Format("failed IsSupportOS : message = {0}", "invalid CurrentBuild"));
                    return false;
                }

                // From this build up, any installation type passes. Below it only an
                // InstallationType of exactly Client passes: build 14393 with Client passes, while
                // 14393 with Server fails.
                if (result < 14394/*Windows Server 2016 } Windows 10 ver 1607 > */)
                {
                    string installType = Utility.ReadRegValue(RegistryHive.LocalMachine,
                                                              "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
                                                              "InstallationType", true, true) as string;
                    if (string.IsNullOrEmpty(installType))
                    {
                        Engine.Log(LogLevel.Error, string.Format("failed IsSupportOS : message = {0}", "invalid InstallationType"));
                        return false;
                    }
                    if (installType != "Client")
                    {
                        string message = Properties.Resource.Msg_NoSupportOS_EN;
                        // Only the exact ja-JP UI culture gets the Japanese text; every other
                        // culture gets English.
                        if (System.Globalization.CultureInfo.CurrentUICulture.Name == "ja-JP")
                        {
                            message = Properties.Resource.Msg_NoSupportOS_JP;
                        }
                        // The message box appears only in Full or Passive display; other modes
                        // only log the message.
                        if (Command.Display == Display.Full || Command.Display == Display.Passive)
                        {
                            System.Windows.MessageBox.Show(message,
                                                           Properties.Resource.WindowTitle,
                                                           System.Windows.MessageBoxButton.OK,
                                                           System.Windows.MessageBoxImage.Error);
                        }
                        Engine.Log(LogLevel.Error, string.Format("{0}", message));
                        return false;
                    }
                }
                return true;
			}
			catch (Exception e)
			{
				Engine.Log(LogLevel.Error, string.Format("exeption(IsSupportOS) : message = {0}", e.Message));
			}
			// Exceptions also count as unsupported, so Run quits with 1603.
			return false;
		}
	}
}
