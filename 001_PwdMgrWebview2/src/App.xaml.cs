/*
 * Runs the program from launch to exit code. The constructor sets up tracing and the default
 * window font. Application_Startup then lets only one copy run, parses the command line into
 * options, picks the WebView cache folder and copies the debug switches over. It shows the WebView
 * window modally and turns the window's result into the process exit code. A named mutex kept in a
 * field marks the running copy until Application_Exit disposes it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.IO;
using WrapForCS;

namespace PwdMgrWebview2
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Exit codes the caller sees: 0 success, -1 failure or error, -2 another copy running, -4
        /// canceled. -3 (bad arguments) is not reached: Parse accepts every argument, and the window
        /// shows invalid ones as an error.
        /// </summary>
        int EXIT_SUCCEEDED = 0;
        int EXIT_FAILED = -1;
        int EXIT_ALREADY_EXISTS = -2;
        int EXIT_INVALID_PARAMETERS = -3;
        int EXIT_CANCELED = -4;
        System.Threading.Mutex mutex;

        public App()
        {
            // This runs first so that every later Trace call reaches the log file, and so the
            // DebugCtrl switches copied in Application_Startup have already been read.
            DebugCtrl.InitDebugLogger();
            ChangeDefaultFont();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Trace.WriteLine("--- Application_Startup ---");

                mutex = new System.Threading.Mutex(false, @"PwdMgrWebView2_{B1E84DD8-AAAA-43F9-9467-E7C942087331}");
                // A zero timeout makes this a test rather than a wait. A false result means
                // another process owns the mutex, so that copy is brought forward and this one
                // exits with -2.
                if (mutex.WaitOne(0, false) == false)
                {
                    Trace.WriteLine("The application is already running.");
                    ActivatePrevProc.ActivatePreviousProcess("PwdMgrWebview2");
                    Shutdown(EXIT_ALREADY_EXISTS);
                    return;
                }

                var options = new PwdMgrWebviewCore.Options();
                if (OptionCtrl.Parse(e.Args, options) == false)
                {
                    Trace.WriteLine("Invalid arguments.", "Exit the application.");
                    Shutdown(EXIT_INVALID_PARAMETERS);
                    return;
                }
                Trace.WriteLine(Environment.UserName, "UserName");
                Trace.WriteLine(Environment.MachineName, "MachineName");

                // キャッシュフォルダを取得
                if (options.EnableDesktopSso())
                {
                    // With desktop SSO the cache goes in a machine-wide folder under
                    // CommonApplicationData; otherwise each user gets it under their own
                    // LocalApplicationData.
                    options.CacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Talvora PasswordManager\Webview\User Data");
                }
                else
                {
                    options.CacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Talvora PasswordManager\Webview\User Data");
                }
                Trace.WriteLine(options.EnableDesktopSso(), "EnableDesktopSso");
                Trace.WriteLine(options.CacheDir, "CacheDir");

                options.InitWebCacheType();
                Trace.WriteLine(options.WebCacheType, "WebCacheType");

                // These copy the switches that DebugCtrl read from the registry in the
                // constructor; both stay false when the debug key or the OutputLog value is
                // absent.
                options.OutputDebugLog = DebugCtrl.OutputDebugLog;
                options.IsDebugMode = DebugCtrl.WebViewDebugMode;

                ActivatePrevProc.ActivatePreviousProcess("PwdMgrWebview2");

                var window = new PwdMgrWebviewCore.WebViewWindow(options);
                // ShowDialog blocks until the window closes. The window's own result tells the
                // endings apart: null is treated as canceled, false as failed and true as succeeded.
                window.ShowDialog();
                var result = window.Result;
                if (result == null)
                {
                    Trace.WriteLine("Canceled.", "Exit the application.");
                    Shutdown(EXIT_CANCELED);
                    return;
                }

                if (result == false)
                {
                    Trace.WriteLine("Failed to authentication.", "Exit the application.");
                    Shutdown(EXIT_FAILED);
                    return;
                }

                Trace.WriteLine("Authentication succeeded.", "Exit the application.");
                Shutdown(EXIT_SUCCEEDED);
                return;
            }
            catch (Exception ex)
            {
                // Any exception, whether from setup or from the window, ends the program with -1
                // after logging only its message.
                Trace.WriteLine("An error has occurred. " + ex.Message, "Exit the application.");
                Shutdown(EXIT_FAILED);
                return;
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                mutex.Dispose();
            }
        }

        /// <summary>
        /// Gives Window a default Style that sets the font, through the default value in the Style
        /// property's metadata, so windows without a style of their own use it. Any exception is
        /// ignored and the system font stays.
        /// </summary>
        private void ChangeDefaultFont()
        {
            try
            {
                FontFamily ff = new FontFamily("Meiryo UI");
                Style stlWindow = new Style(typeof(Window));
                stlWindow.Setters.Add(new Setter(Window.FontFamilyProperty, ff));
                FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(stlWindow));
            }
            catch
            {
            }
        }
    }
}
