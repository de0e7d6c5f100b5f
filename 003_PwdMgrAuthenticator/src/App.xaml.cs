using System;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using PwdMgrAuthenticator.Data;
using WrapForCS;

namespace PwdMgrAuthenticator
{
    /// <summary>
    /// Starts the authenticator: the command line goes to SettingsCtrl, then DesktopSsoWindow runs
    /// and its result becomes the exit code (0 canceled, 1 succeeded, 2 failed, -1 invalid
    /// arguments).
    /// </summary>
    public partial class App : Application
    {
        int EXIT_INVALID_PARAMETERS = -1;

        public App()
        {
            DebugCtrl.InitDebugLogger();
            // Meiryo UI as the default font of every Window.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(
                new Style(typeof(Window)) { Setters = { new Setter(Window.FontFamilyProperty, new FontFamily("Meiryo UI")) } }));
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Trace.WriteLine("--- Application_Startup ---");

                var settings = SettingsCtrl.GetInstance();
                if (settings.Init(e.Args) == false)
                {
                    Trace.WriteLine("Invalid arguments.", "Exit the application.");
                    Shutdown(EXIT_INVALID_PARAMETERS);
                    return;
                }
                if (DebugCtrl.OutputDebugLog)
                {
                    settings.DebugPrint();
                }

                var window = new DesktopSsoWindow();
                window.ShowDialog();

                Trace.WriteLine(window.GetResult(), "Exit the application.");
                Shutdown((int)window.GetResult());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("An error has occurred. " + ex.Message, "Exit the application.");
                Shutdown((int)DesktopSsoWindow.RESULT_CODE.RET_FAILED);
            }
        }
    }
}
