/*
 * Window that hosts a progress page and the browser page in two frames and turns browsing status
 * into what the user sees. StatusEvent is the callback handed to WebViewerPanel; its methods route
 * into SetStatus, the URL box, and SendResult followed by Close. SendResult passes the panel's
 * AuthResponse on with the session id and maps it to DialogResult and Result. The resultSent flag
 * lets a window closed without a sign-in still report its result, and keeps a close after
 * EndBrowsing from sending it again.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WrapForCS;

namespace PwdMgrWebviewCore
{
    public partial class WebViewWindow : Window
    {
        /// <summary>
        /// Lets the browser page drive the window without depending on its controls; each call goes
        /// straight to the stored window.
        /// </summary>
        public class StatusEvent
        {
            private WebViewWindow mainWin;

            /// <summary>
            /// STATUS_NONE shows the browser; the other three show the progress frame in its
            /// loading, warning or error form.
            /// </summary>
            public enum STATUS
            {
                STATUS_NONE = 0,
                STATUS_LOADING = 1,
                STATUS_WARNING = 2,
                STATUS_ERROR = 3
            }

            public StatusEvent(WebViewWindow win)
            {
                mainWin = win;
            }

            public void SetLoadingStatus()
            {
                mainWin.SetLoadingStatus();
            }

            public void SetDefaultStatus()
            {
                mainWin.SetStatus(STATUS.STATUS_NONE, string.Empty, string.Empty, false);
            }

            public void SetWarningStatus(string title, string message, bool hasErrorWebPage)
            {
                mainWin.SetStatus(STATUS.STATUS_WARNING, title, message, hasErrorWebPage);
            }

            public void SetErrorStatus(string title, string message, bool hasErrorWebPage)
            {
                mainWin.SetStatus(STATUS.STATUS_ERROR, title, message, hasErrorWebPage);
            }

            public void EndBrowsing()
            {
                // SendResult runs before Close so that resultSent is already true when
                // Window_OnClosing fires, and the response goes out once.
                mainWin.SendResult();
                mainWin.Close();
            }

            public void ChangeUrl(string url)
            {
                // Updated as each navigation starts, and read back by the submit and clear buttons
                // as the address to browse.
                mainWin.URL.Text = url;
            }
        }

        private ProgressPage progressPage;
        private WebViewerPanel webViewerPage;
        private Options options;
        private StatusEvent statusEvt;
        /// <summary>
        /// Tracks whether the failed page is revealed under an error message; reset to false
        /// whenever an error with details is shown.
        /// </summary>
        private bool openDetailsPanel;
        /// <summary>
        /// Set by SendResult; checked when the window closes.
        /// </summary>
        private bool resultSent;

        /// <summary>
        /// The result SendResult chose: true succeeded, false failed before the web API was
        /// called, null closed after it. App exits with the code that matches it.
        /// </summary>
        public bool? Result { get; private set; }

        public WebViewWindow(Options options)
        {
            this.options = options;

            // Default WebViewWindow
            this.InitializeComponent();
            // The debug header is collapsed by default.
            this.DebugHeader.Visibility = Visibility.Collapsed;

            this.Title = Properties.Resources.RcStrWindowTitle;
            statusEvt = new StatusEvent(this);
            progressPage = new ProgressPage();
            // The page shares this window's StatusEvent, so its status changes and end of browsing
            // come back here.
            webViewerPage = new WebViewerPanel(options, statusEvt);

            this.Loaded += Window_OnLoaded;
            this.Closing += Window_OnClosing;
        }

        private void Window_OnLoaded(object sender, EventArgs e)
        {
            // Forcefully rebuild window handles
            WrapForCS.UtilWrap.FocusWindow(Process.GetCurrentProcess().MainWindowHandle);

            // The pages are placed in the frames only once the window has loaded; the panel's own
            // Loaded then starts WebView2 setup, while the loading status shows until the panel
            // calls SetDefaultStatus.
            LoadingFrame.Navigate(progressPage);
            WebViewFrame.Navigate(webViewerPage);

            SetLoadingStatus();
        }

        /// <summary>
        /// A window closed without a sign-in (after an error, or before it ended) still reports
        /// its result, so the caller always receives one.
        /// </summary>
        private void Window_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!resultSent)
            {
                SendResult();
            }
        }

        public void SendResult()
        {
            try
            {
                Trace.WriteLine("SendResponse start");
                // Set first, so that a failure below still counts as sent and Window_OnClosing
                // does not retry.
                resultSent = true;

                // Get ONEGATE API result
                AuthResponse response = webViewerPage.GetResult();

                // Send AuthResponse data to sever
                response.SendResponse(options.SessionId);

                // Window result
                if (response.result)
                {
                    // true: I call ONEGATE API directly
                    this.DialogResult = Result = true;
                }
                else if (response.result == false && response.call_web_api == false)
                {
                    // false: Only show MessageBox
                    this.DialogResult = Result = false;
                }

                Trace.WriteLine(response.result, "SendResponse end");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "Failed to SendResponse");
            }
        }

        private void OnClickDetailsButton(object sender, RoutedEventArgs e)
        {
            openDetailsPanel = !openDetailsPanel;
            SetDetailButton();
        }

        private void SetLoadingStatus()
        {
            SetStatus(StatusEvent.STATUS.STATUS_LOADING, string.Empty, string.Empty, false);
        }

        private void SetStatus(StatusEvent.STATUS status, string title, string message, bool detail)
        {
            // Only STATUS_NONE shows the browser, returning early; every other status shows the
            // progress frame and hides the browser.
            switch (status)
            {
                case StatusEvent.STATUS.STATUS_LOADING:
                    progressPage.SetProgress();
                    break;
                case StatusEvent.STATUS.STATUS_WARNING:
                    progressPage.SetWarningMessage(title, message);
                    break;
                case StatusEvent.STATUS.STATUS_ERROR:
                    progressPage.SetErrorMessage(title, message);
                    break;
                default:
                    LoadingFrame.Visibility = Visibility.Collapsed;
                    DetailsButtonPanel.Visibility = Visibility.Collapsed;
                    WebViewFrame.Visibility = Visibility.Visible;
                    return;
            }

            LoadingFrame.Visibility = Visibility.Visible;
            WebViewFrame.Visibility = Visibility.Hidden;
            if (detail)
            {
                // Details mode caps the progress frame at 450 so the details button fits, and
                // starts with the failed page hidden.
                LoadingFrame.MaxHeight = 450;
                DetailsButtonPanel.Visibility = Visibility.Visible;
                openDetailsPanel = false;
                DetailsButton.Content = Properties.Resources.RcStrButtonErrShowDetails;
            }
            else
            {
                LoadingFrame.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                DetailsButtonPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void SetDetailButton()
        {
            // The toggle has no visible effect unless an error with details is currently shown.
            if (DetailsButtonPanel.Visibility != Visibility.Visible)
            {
                return;
            }

            if (openDetailsPanel)
            {
                DetailsButton.Content = Properties.Resources.RcStrButtonErrHideDetails;
                WebViewFrame.Visibility = Visibility.Visible;
            }
            else
            {
                DetailsButton.Content = Properties.Resources.RcStrButtonErrShowDetails;
                WebViewFrame.Visibility = Visibility.Hidden;
            }
        }

        private void OnClick_Submit(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows loading first; Browse then switches to the browser or to an error, or leaves
            // loading showing if the core is not ready yet.
            SetLoadingStatus();
            webViewerPage.Browse(URL.Text);
        }

        private void OnClick_Clear(object sender, System.Windows.RoutedEventArgs e)
        {
            // The old page is replaced, so a later SendResult reads the result of the new page's
            // AuthResponse.
            SetLoadingStatus();
            // The new page starts over in the frame; Browse returns at once until its WebView2
            // core is created.
            webViewerPage = new WebViewerPanel(options, statusEvt);
            WebViewFrame.Navigate(webViewerPage);
            webViewerPage.Browse(URL.Text);
        }
    }
}
