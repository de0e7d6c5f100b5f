/*
 * Hosts a WebView2 browser inside a WPF page, runs a sign-in flow in it and collects session
 * cookie values into an AuthResponse. On Loaded, InitializeAsync validates the options and creates
 * a WebView2 environment over the cache directory, in InPrivate mode when configured. The
 * initialization-completed handler then locks down the browser settings, registers the request,
 * certificate and permission handlers, and dispatches BrowseOneGateAPI to the UI thread to send
 * the SAML login request. After each successful navigation the cookies for the current URL are
 * read. Once the response reports completion, success is recorded and the owning window is told to
 * end browsing; errors are reported through the shared StatusEvent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace PwdMgrWebviewCore
{
    public partial class WebViewerPanel : Page
    {
        /// <summary>
        /// Settings from the window, read by nearly every handler: cache type, debug flags,
        /// certificate thumbprint, cache directory and request header values.
        /// </summary>
        private Options options;
        /// <summary>
        /// Callback into the owning WebViewWindow, used to switch between progress, error and
        /// browser views, update the URL box, and send the result and close.
        /// </summary>
        private WebViewWindow.StatusEvent statusEvt;
        /// <summary>
        /// Result built up over a browsing session: cleared by BrowseOneGateAPI, Browse and Reload,
        /// filled by the navigation and certificate handlers, and read by the window through
        /// GetResult.
        /// </summary>
        private AuthResponse onegateApiResponse = new AuthResponse();
        private OneGateWebAPI onegateApi = new OneGateWebAPI();

        /// <summary>
        /// Only stores state and hooks Loaded; the browser core is created later, and Browse and
        /// Reload return without effect until it exists.
        /// </summary>
        public WebViewerPanel(Options options, WebViewWindow.StatusEvent statusEvt)
        {
            this.options = options;
            this.statusEvt = statusEvt;
            this.InitializeComponent();
            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // InitializeAsync is started without being awaited; it catches its own failures and
            // reports them through statusEvt.
            InitializeAsync();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the live instance the handlers keep writing to, so the caller sees the state as
        /// of the moment it reads it.
        /// </summary>
        internal AuthResponse GetResult()
        {
            return onegateApiResponse;
        }

        // Initialize
        //  https://learn.microsoft.com/en-us/microsoft-edge/webview2/how-to/panelembed?tabs=csharp
        //  https://learn.microsoft.com/ja-jp/microsoft-edge/webview2/how-to/navigation?tabs=csharp
        //  https://learn.microsoft.com/ja-jp/microsoft-edge/webview2/how-to/webresourcerequested?tabs=csharp
        //  https://learn.microsoft.com/ja-jp/microsoft-edge/webview2/reference/win32/corewebview2?view=webview2-1.0.2535.41#postwebmessageasjsonstring_experimental
        //  https://learn.microsoft.com/ja-jp/microsoft-edge/webview2/how-to/cookies?tabs=win32
        private async void InitializeAsync()
        {
            Trace.WriteLine("InitializeAsync");

            try
            {
                // Any exception from validation or environment creation reaches the catch below,
                // which shows an initialization error with hasErrorWebPage false, so no details
                // button appears.
                options.IsValidParameters();

                // Loaded can fire again if the page re-enters the visual tree; returning here
                // keeps the handlers from being attached twice and the core from being created
                // again.
                if (WebViewer.IsInitialized && WebViewer.CoreWebView2 != null)
                {
                    return;
                }

                // The handlers are attached before EnsureCoreWebView2Async so that the
                // initialization-completed event it raises reaches
                // WebView_CoreWebView2InitializationCompleted.
                WebViewer.CoreWebView2InitializationCompleted += new EventHandler<CoreWebView2InitializationCompletedEventArgs>(WebView_CoreWebView2InitializationCompleted);
                WebViewer.NavigationStarting += new EventHandler<CoreWebView2NavigationStartingEventArgs>(WebView_NavigationStarting);
                WebViewer.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs>(WebView_NavigationCompleted);

                // A null browser folder uses the installed WebView2 runtime, and CacheDir becomes
                // the user data folder where cookies and cache are stored between runs.
                var environment = await CoreWebView2Environment.CreateAsync(null, options.CacheDir);

                var controllerOptions = environment.CreateCoreWebView2ControllerOptions();
                // Only IN_PRIVATE keeps profile data out of CacheDir; the other cache types write
                // to disk and rely on the remember-me cookie deletion below.
                controllerOptions.IsInPrivateModeEnabled = (options.WebCacheType == Options.WEB_CACHE_TYPE.IN_PRIVATE) ? true : false;

                await WebViewer.EnsureCoreWebView2Async(environment, controllerOptions);
            }
            catch (Exception ex)
            {
                statusEvt.SetErrorStatus(Properties.Resources.RsStrMsgErrOneGateAuth,
                    $"{Properties.Resources.RsStrMsgErrInitialize} {ex.Message}", false);
                Trace.WriteLine($"{Properties.Resources.RsStrMsgErrInitialize} {ex.Message}");
            }
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Runs once the core exists, or has failed to be created; every remaining setup step
            // and the first navigation start from here.
            Trace.WriteLine(e.IsSuccess, "WebView_CoreWebView2InitializationCompleted");

            // Check InitializationComplete result and show error message
            if (!e.IsSuccess)
            {
                // On failure no navigation is started, so the window stays on this error status.
                statusEvt.SetErrorStatus(Properties.Resources.RsStrMsgErrOneGateAuth,
                    $"{Properties.Resources.RsStrMsgErrInitialize} {e.InitializationException.Message}", false);
                Trace.WriteLine($"{Properties.Resources.RsStrMsgErrInitialize} {e.InitializationException.Message}");
                return;
            }

            try
            {
                // All settings are applied before the first navigation, so every page sees
                // autofill, context menus, accelerator keys, script dialogs, host objects and web
                // messages disabled, and sees the user agent from Utils.
                WebViewer.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                WebViewer.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;

                WebViewer.CoreWebView2.Settings.IsStatusBarEnabled = false;
                WebViewer.CoreWebView2.Settings.UserAgent = Utils.GetUserAgentValue();
                WebViewer.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                WebViewer.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                WebViewer.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                WebViewer.CoreWebView2.Settings.AreHostObjectsAllowed = false;
                WebViewer.CoreWebView2.Settings.IsWebMessageEnabled = false;

                // Set Request Handler
                foreach (string host in Utils.GetXHttpRequestFilterHost())
                {
                    // Only requests whose URI matches one of these filters reach
                    // CoreWebView2_WebResourceRequested; CoreWebView2WebResourceContext.All covers
                    // documents, scripts and XHRs alike.
                    WebViewer.CoreWebView2.AddWebResourceRequestedFilter(host, CoreWebView2WebResourceContext.All);
                }
                WebViewer.CoreWebView2.WebResourceRequested += new EventHandler<CoreWebView2WebResourceRequestedEventArgs>(CoreWebView2_WebResourceRequested);

                // The certificate handler may set client_cert_notfound_error, which
                // WebView_NavigationCompleted later uses to choose its error message.
                WebViewer.CoreWebView2.ClientCertificateRequested += new EventHandler<CoreWebView2ClientCertificateRequestedEventArgs>(WebView_ClientCertificateRequested);

                WebViewer.CoreWebView2.PermissionRequested += HandlePermissionRequested;

                // DevTools can be opened only in debug mode; OutputDebugLog separately turns on
                // response body logging.
                WebViewer.CoreWebView2.Settings.AreDevToolsEnabled = options.IsDebugMode;

                if (options.OutputDebugLog)
                {
                    WebViewer.CoreWebView2.WebResourceResponseReceived += new EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs>(CoreWebView2_WebResourceResponseReceived);
                }

                // Show Developer Tools
                if (options.IsDebugMode)
                {
                    try
                    {
                        Trace.WriteLine("OpenDevToolsWindow");
                        // A failure to open DevTools is swallowed so that debugging never stops
                        // the sign-in from starting.
                        WebViewer.CoreWebView2.OpenDevToolsWindow();
                    }
                    catch
                    {
                    }
                }

                // The optional 5000 ms delay runs on a pool thread so the UI stays responsive; the
                // navigation itself is marshalled back through Dispatcher.Invoke because
                // CoreWebView2 may only be used on its UI thread.
                Task.Run(() =>
                {
                    if (options.IsDebugMode)
                    {
                        // For the initial WebView2 startup.
                        Task.Delay(5000).Wait();
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BrowseOneGateAPI();
                    }));
                });
            }
            catch (Exception ex)
            {
                statusEvt.SetErrorStatus(Properties.Resources.RsStrMsgErrOneGateAuth,
                    $"{Properties.Resources.RsStrMsgErrInitialize} {ex.Message}", false);
                Trace.WriteLine($"{Properties.Resources.RsStrMsgErrInitialize} {ex.Message}");
            }
        }

        private void HandlePermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            // Only camera requests are forced to Allow; for every other kind State is left alone
            // and WebView2 applies its default handling.
            if (e.PermissionKind == CoreWebView2PermissionKind.Camera)
            {
                e.State = CoreWebView2PermissionState.Allow;
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            // Runs for each filtered request and edits its headers in place before it is sent: the
            // common headers are always added, and the desktop SSO headers only when
            // EnableDesktopSso returns true.
            Utils.SetXHttpRequestHeaders(args.Request.Headers, options);
            if (options.EnableDesktopSso())
            {
                Utils.SetXHttpRequestDesktopSsoHeaders(args.Request.Headers, options);
            }

            Trace.WriteLine(args.Request.Uri, args.Request.Method);

            // Content is null for requests without a body, such as plain GETs; only the length is
            // logged, never the body.
            if (args.Request.Content != null)
            {
                Trace.WriteLine(args.Request.Content.Length, " Content.Length");
            }
        }

        private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            // Response bodies are logged only for URLs that IsRecordUrl accepts.
            if (!Utils.IsRecordUrl(e.Request.Uri))
            {
                return;
            }

            // GetContentAsync is continued through its awaiter rather than awaited, so the event
            // handler returns at once and the body is read as text when it arrives.
            var task = e.Response.GetContentAsync().GetAwaiter();
            task.OnCompleted(() =>
            {
                try
                {
                    Trace.WriteLine(new StreamReader(task.GetResult()).ReadToEnd(), "Response");
                }
                catch
                {
                    // Ignore binary error.
                }
            });
        }

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Fires for redirects too, so the URL box follows every hop.
            statusEvt.ChangeUrl(e.Uri);

            Trace.WriteLine(e.Uri, "NavigationStarting");
            Trace.WriteLine(e.IsRedirected, " IsRedirected");

            // In UNUSE_REMEMBER_ME mode, the remember-me cookies are deleted as a login URL starts
            // loading, and again after a completed sign-in in WebView_NavigationCompleted.
            if (options.WebCacheType == Options.WEB_CACHE_TYPE.UNUSE_REMEMBER_ME
                && Utils.IsLoginUrl(e.Uri))
            {
                DeleteRememberMeCookies(e.Uri);
            }
        }

        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The completed event carries no URI, so the control's current Source is used, which
            // reflects the final URL after redirects.
            string url = WebViewer.Source.ToString();

            Trace.WriteLine(url, "NavigationCompleted");
            Trace.WriteLine(e.IsSuccess, " IsSuccess");

            if (!e.IsSuccess)
            {
                string message;
                // If the certificate handler found no usable certificate, a certificate message
                // replaces the HTTP error text; hasErrorWebPage true lets the user reveal the
                // failed page through the details button.
                if (onegateApiResponse.client_cert_notfound_error)
                {
                    message = Utils.GetClientCertNotfoundErrorMessage(e);
                }
                else
                {
                    message = Utils.GetHttpErrorMessage(e);
                }
                Trace.WriteLine(message);

                // Show error message.
                statusEvt.SetErrorStatus(Properties.Resources.RsStrMsgErrOneGateAuth, message, true);

                // Stores the status code and message, which SendResult reads when the window
                // closes.
                onegateApiResponse.SetResultOfFailure(e.HttpStatusCode, message);
                return;
            }

            // Navigate login page
            if (Utils.IsLoginUrl(url))
            {
                // The login page needs user input, so the browser is focused and no cookies are
                // read.
                WebViewer.Focus();
                return;
            }

            // GetCookie copies any matching session cookie values into onegateApiResponse before
            // IsCompleted is checked.
            await GetCookie(url);

            Trace.WriteLine(onegateApiResponse.IsCompleted(), " IsCompleted");
            if (onegateApiResponse.IsCompleted())
            {
                // Delete sso cookie from cache
                if (options.WebCacheType == Options.WEB_CACHE_TYPE.UNUSE_REMEMBER_ME)
                {
                    DeleteRememberMeCookies(url);
                }

                // SetResultOfSuccess must run before EndBrowsing, because EndBrowsing calls
                // SendResult, which reads the result before closing the window.
                WebViewer.Visibility = Visibility.Hidden;
                onegateApiResponse.SetResultOfSuccess();

                // Close window
                statusEvt.EndBrowsing();
            }
        }

        private void BrowseOneGateAPI()
        {
            Trace.WriteLine("BrowseOneGateAPI");

            // Reached only from the initialization handler after a successful setup, but it
            // returns silently if no core exists.
            if (!WebViewer.IsInitialized || WebViewer.CoreWebView2 == null)
            {
                return;
            }

            // Clears the previous result; SetDefaultStatus hides the progress frame and shows the
            // browser.
            onegateApiResponse.Clear();
            statusEvt.SetDefaultStatus();

            // Create Web Resource Request
            var request = onegateApi.SAMLLoginRequest(WebViewer.CoreWebView2, options);
            // Marks that the web API was called; when the final result is false, this leaves the
            // window's DialogResult unset instead of false.
            onegateApiResponse.call_web_api = true;
            WebViewer.CoreWebView2.NavigateWithWebResourceRequest(request);
        }


        /// <summary>
        /// Navigates to user-typed text with a plain GET request carrying no headers or body; the
        /// request still passes through the header filter if its URI matches.
        /// </summary>
        public void Browse(string url)
        {
            // Initializing
            if (!WebViewer.IsInitialized || WebViewer.CoreWebView2 == null)
            {
                return;
            }

            try
            {
                onegateApiResponse.Clear();

                // Parsing validates the text first: empty or relative input throws
                // UriFormatException before the status changes, and the catch shows it as an
                // error.
                Uri uri = new Uri(url);

                statusEvt.SetDefaultStatus();

                // Create Web Resource Request
                CoreWebView2WebResourceRequest request = WebViewer.CoreWebView2.Environment.CreateWebResourceRequest(url, "GET", null, null);

                WebViewer.CoreWebView2.NavigateWithWebResourceRequest(request);
            }
            catch (Exception ex)
            {
                statusEvt.SetErrorStatus(Properties.Resources.RsStrMsgErrOneGateAuth, ex.Message, false);
            }
        }

        public void Reload()
        {
            // Initializing
            if (!WebViewer.IsInitialized || WebViewer.CoreWebView2 == null)
            {
                return;
            }

            Trace.WriteLine("Reload");
            try
            {
                // Clearing first means the reloaded page rebuilds the result from scratch.
                onegateApiResponse.Clear();
                WebViewer.CoreWebView2.Reload();
            }
            catch (Exception ex)
            {
                statusEvt.SetErrorStatus(Properties.Resources.RsStrMsgErrOneGateAuth, ex.Message, false);
            }
        }

        private void ClearWebUSB()
        {
            try
            {
                WebViewer.CoreWebView2.ExecuteScriptAsync(
                    "try { navigator.usb.getDevices().then((devices) => { console.log(`Device count: ${devices.length}`); devices.forEach((device) => { console.log(`Product: ${device.productName} Serial number ${device.serialNumber}`); device.forget(); });}); } catch (error) { console.error(error); }");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "Failed to clear the Web USB device cache.");
            }
        }

        /// <summary>
        /// Chooses the client certificate. A thumbprint match wins; with no thumbprint and exactly
        /// one candidate, that candidate is used; with no thumbprint and several, WebView2's own
        /// dialog is shown; every other case flags a certificate error. For example, an empty
        /// thumbprint with 3 candidates opens the dialog, while a set thumbprint that matches
        /// neither of 2 candidates sets client_cert_notfound_error.
        /// </summary>
        private void WebView_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
        {
            Trace.WriteLine("ClientCertificateRequested");
            Trace.WriteLine(e.Host, " Host");
            Trace.WriteLine(e.IsProxy, " IsProxy");
            Trace.WriteLine(e.Port, " Port");

            // An empty thumbprint means that no particular certificate was requested.
            string cert_thumbprint = string.Empty;
            if (options.HasCertificate()) cert_thumbprint = options.ClientCertificateHash;
            Trace.WriteLine(cert_thumbprint, " Target Certificate");

            var certList = e.MutuallyTrustedCertificates;
            Trace.WriteLine(certList.Count, " ClientCertificate count");

            foreach (CoreWebView2ClientCertificate cert in certList)
            {
                try
                {
                    Trace.WriteLine(cert.DisplayName, " DisplayName");
                    Trace.WriteLine(cert.Subject, "  Subject");
                    Trace.WriteLine(cert.Issuer, "  Issuer");

                    // GetCertHash returns the SHA-1 hash, and its hex form is compared
                    // case-insensitively with the configured value, so "AB12" matches "ab12".
                    string hash = Utils.ByteToHexString(cert.ToX509Certificate2().GetCertHash());
                    Trace.WriteLine(hash, "  Hash");

                    if (string.Compare(hash, cert_thumbprint, true) == 0)
                    {
                        Trace.WriteLine("Certificate found.");
                        e.SelectedCertificate = cert;
                        e.Handled = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Ignore bad cert.
                    Trace.WriteLine(ex.Message, "Failed to get certificate information");
                    continue;
                }
            }

            Trace.WriteLine("Certificate not found.");

            // Cert authentication does not succeed if no certificate is found.
            if (certList.Count == 0)
            {
                // Handled with no SelectedCertificate continues without a certificate; the flag
                // makes a resulting failed navigation show the certificate message.
                e.Handled = true;
                onegateApiResponse.client_cert_notfound_error = true;
                return;
            }

            // Select the default certificate when there is only one certificate and no target certificate is specified.
            if (string.IsNullOrEmpty(cert_thumbprint) && certList.Count == 1)
            {
                Trace.WriteLine("Use the default certificate.");
                // Don't call "e.Cancel = true;" because if you specify a different risk's server
                // certificate, the certificate selection dialog box may not be displayed.
                e.SelectedCertificate = certList.LastOrDefault();
                e.Handled = true;
                return;
            }

            // Show the certificate selection dialog when there are multiple certificates and no target certificate is specified.
            if (string.IsNullOrEmpty(cert_thumbprint) && certList.Count > 0)
            {
                // The zero-certificate case has already returned, so this branch covers an empty
                // thumbprint with two or more certificates; Handled false leaves the choice to
                // WebView2's selection dialog.
                Trace.WriteLine("Displays the certificate selection dialog.");
                // It would be better to abort here if we could know the value of FrameId.
                // But we decided to display the certificate selection dialog specially
                // since we cannot get it.
                e.Handled = false;
                return;
            }

            // Cert authentication does not succeed if the target certificate is specified but cannot be found.
            // OR
            // Cert authentication does not succeed if the target certificate is not specified and there are multiple certificates.
            e.Handled = true;
            // Reached only when a thumbprint was configured and matched none of the candidates.
            onegateApiResponse.client_cert_notfound_error = true;
        }

        private async Task GetCookie(string url)
        {
            // If several cookies match a rule, the value of the last one read wins; cookies that
            // match neither rule are ignored.
            Trace.WriteLine(url, "GetCookie");

            var cookieList = await WebViewer.CoreWebView2.CookieManager.GetCookiesAsync(url);
            foreach (var cookie in cookieList)
            {
                Trace.WriteLine(cookie.Name, " name");
                // Logs only the value's length, treating a null value as 0.
                Trace.WriteLine(cookie.Value == null ? 0 : cookie.Value.Length, " value length");

                if (Utils.IsOneGateCookie(cookie.Name, cookie.Value))
                {
                    onegateApiResponse.onegate_session = cookie.Value;
                }
                else if (Utils.IsPeXCookie(cookie.Name, cookie.Value))
                {
                    onegateApiResponse.pex_session = cookie.Value;
                }
            }
        }

        private void DeleteRememberMeCookies(string url)
        {
            // Deletes the three fixed remember-me cookie names scoped to this URL; nothing waits
            // for or checks the deletion.
            Trace.WriteLine(url, "DeleteRememberMeCookies");

            WebViewer.CoreWebView2.CookieManager.DeleteCookies("__Host-remember_me", url);
            WebViewer.CoreWebView2.CookieManager.DeleteCookies("__Host-remember_me_sn", url);
            WebViewer.CoreWebView2.CookieManager.DeleteCookies("__Host-remember_me_userid", url);
        }
    }
}
