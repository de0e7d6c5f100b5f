/*
 * Runs a WPF sign-in window that swaps pages inside MainFrame and reports its outcome through
 * GetResult. ChangeStatus is the one place that picks the page and sets the three footer buttons,
 * and each page's events lead back into the handlers here. A user-name login calls
 * DesktopSsoCtrlWrap.DesktopSsoAuthentication on a worker thread, parses the reply into
 * lastAuthResponse and, on success, shows the Windows-user page; the QR path fills
 * lastAuthResponse from an offline cache instead. Picking an account on that page sends
 * lastAuthResponse as JSON to the parent process through ExecCtrlWrap and closes. A code login
 * checks a control code and then either sets a temporary password and runs the user-name login, or
 * confirms a deactivation code and closes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PwdMgrAuthenticator.Data;
using PwdMgrCsCore.Data;
using PwdMgrAuthenticator.Pages;
using WrapForCS;

namespace PwdMgrAuthenticator
{
    public partial class DesktopSsoWindow : Window
    {
        /// <summary>
        /// Outcome a caller reads through GetResult once the window has closed; RET_CANCEL is 0, so
        /// it is also the default value.
        /// </summary>
        public enum RESULT_CODE
        {
            RET_CANCEL = 0,
            RET_SUCCEEDED,
            RET_FAILED
        }

        /// <summary>
        /// Starts as cancel, so any close path that never sets it reports cancel; only
        /// Button_OnOkWindowsLogin sets RET_SUCCEEDED.
        /// </summary>
        private RESULT_CODE result = RESULT_CODE.RET_CANCEL;

        /// <summary>
        /// One value per screen that ChangeStatus can show.
        /// </summary>
        enum UI_STATUS
        {
            UI_ONEGATE_AUTH = 0,
            UI_WINDOWS_USER,
            UI_QR_AUTH,
            UI_PROGRESS,
            UI_NO_AUTHENTICATOR,
            UI_ONEGATE_CODE_AUTH
        };

        /// <summary>
        /// Every page except noAuthenticatorPage is built once in the constructor and reused, which
        /// is why later code dereferences them with the null-forgiving operator;
        /// noAuthenticatorPage is created on first use in ChangeStatus.
        /// </summary>
        private ProgressPage? progressPage;
        private OneGateAuthPage? oneGateAuthPage;
        private OneGateCodeAuthPage? oneGateCodeAuthPage;
        private QRAuthPage? qrAuthPage;
        private WinUserPage? winUserPage;
        private NoAuthenticatorPage? noAuthenticatorPage;
        /// <summary>
        /// These defaults last only until Window_OnLoaded overwrites them from SettingsCtrl, which
        /// happens before the first ChangeStatus call, and that call reads them to show or hide the
        /// OS and QR buttons.
        /// </summary>
        private bool enableOsLogin = false;
        private bool enableQRLogin = true;
        /// <summary>
        /// Counts code-login failures in a row; it is reset on load and whenever a code passes
        /// validation.
        /// </summary>
        private int codeErrorCount = 0;
        /// <summary>
        /// Shared by the user-name, QR and Windows-user steps: each login path clears and refills
        /// it, and Button_OnOkWindowsLogin serializes it for the parent process.
        /// </summary>
        private PwdMgrAuthenticator.Data.DesktopSsoAuthResponse lastAuthResponse = new PwdMgrAuthenticator.Data.DesktopSsoAuthResponse();
        /// <summary>
        /// When codeErrorCount reaches this value the window closes as cancel instead of showing
        /// the code screen again.
        /// </summary>
        private int MAX_CODE_TRY_COUNT = 10;

        public DesktopSsoWindow()
        {
            InitializeComponent();

            progressPage = new ProgressPage();
            oneGateAuthPage = new OneGateAuthPage();
            oneGateCodeAuthPage = new OneGateCodeAuthPage();
            qrAuthPage = new QRAuthPage();
            winUserPage = new WinUserPage();
            result = RESULT_CODE.RET_CANCEL;

            // Setup runs on ContentRendered, after the window is first drawn, so settings are read
            // and the first page is shown only once the window is visible.
            this.ContentRendered += (s, e) => Window_OnLoaded(s, e);
            // Both user-name pages report a login-type switch to the same handler, and the bool it
            // receives picks the screen.
            oneGateAuthPage.OnOkEvent += new OneGateAuthPage.OkEventHandler(Button_OnOkOneGateLogin);
            oneGateAuthPage.OnChangeLoginType += new OneGateAuthPage.ChangeLoginTypeHandler(Link_OnClickChangeLoginType);
            oneGateCodeAuthPage.OnOkEvent += new OneGateCodeAuthPage.OkEventHandler(Button_OnOkOneGateCodeLogin);
            oneGateCodeAuthPage.OnChangeLoginType += new OneGateCodeAuthPage.ChangeLoginTypeHandler(Link_OnClickChangeLoginType);
            winUserPage.OnOkEvent += new WinUserPage.OkEventHandler(Button_OnOkWindowsLogin);
            winUserPage.OnCancelEvent += new WinUserPage.CancelEventHandler(Button_OnCancelWindowsLogin);
            qrAuthPage.OnOkEvent += new QRAuthPage.OkEventHandler(Button_OnOkQRLogin);
            qrAuthPage.OnCancelEvent += new QRAuthPage.CancelEventHandler(Button_OnCancelQRLogin);

            // All footer buttons start hidden; ChangeStatus decides which ones to show for each
            // screen.
            ButtonAuthOS.Visibility = System.Windows.Visibility.Collapsed;
            ButtonAuthQR.Visibility = System.Windows.Visibility.Collapsed;
            ButtonAuthOneGate.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Window_OnLoaded(object sender, EventArgs e)
        {
            // Brings the process's main window to the front before the first page is shown.
            var hWnd = Process.GetCurrentProcess().MainWindowHandle;
            UtilWrap.FocusWindow(hWnd);

            var s = SettingsCtrl.GetInstance();
            enableOsLogin = s.EnableWinLogin;
            enableQRLogin = s.EnableQRLogin;
            codeErrorCount = 0;

            ChangeStatus(UI_STATUS.UI_ONEGATE_AUTH);
        }

        private void Button_OnClose(object sender, RoutedEventArgs e)
        {
            result = RESULT_CODE.RET_CANCEL;
            this.Close();
        }

        private void Button_OnOkOneGateLogin(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Button_OnOkOneGateLogin");
            ChangeStatus(UI_STATUS.UI_PROGRESS);
            progressPage!.SetSmallMessage(PwdMgrAuthenticator.Properties.Resources.RcStrMsgWaitingForLogin);
            // The task is discarded because DoOneGateLogin catches its own exceptions and makes
            // every UI change through Dispatcher. The empty method string is handed to
            // SettingsCtrl.GetOneGateLoginMethod along with the typed user name.
            _ = DoOneGateLogin(string.Empty, oneGateAuthPage!.GetOneGateUserName());
        }

        private void Button_OnOkWindowsLogin(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Button_OnOkWindowsLogin");
            // The chosen account is stored in the shared response so that GetResponseJson includes
            // it in what the parent receives.
            lastAuthResponse.selectedAccount = winUserPage!.GetAccountInfo();
            if (DebugCtrl.OutputDebugLog)
            {
                Trace.WriteLine(lastAuthResponse.selectedAccount?.ToDebugString(), " Selected account");
            }

            // An empty JSON string is reported as cancel and nothing is sent; otherwise the JSON
            // goes to the parent, keyed by the InstanceId from settings. The window closes in both
            // cases.
            var response = lastAuthResponse.GetResponseJson();
            if (string.IsNullOrEmpty(response))
            {
                result = RESULT_CODE.RET_CANCEL;
            }
            else
            {
                result = RESULT_CODE.RET_SUCCEEDED;
                Trace.WriteLine(ExecCtrlWrap.ResponseToParentProcess(SettingsCtrl.GetInstance().InstanceId, response), "[Response] ResponseToParentProcess");
            }
            this.Close();
        }

        private void Button_OnCancelWindowsLogin(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Button_OnCancelWindowsLogin");
            result = RESULT_CODE.RET_CANCEL;
            this.Close();
        }

        private void Button_OnOkOneGateCodeLogin(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Button_OnOkOneGateCodeLogin");
            ChangeStatus(UI_STATUS.UI_PROGRESS);
            progressPage!.SetSmallMessage(PwdMgrAuthenticator.Properties.Resources.RcStrMsgWaitingForLogin);
            // Runs synchronously on the UI thread; any network login it starts is handed off to
            // DoOneGateLogin.
            DoOneGateCodeLogin();
        }
        private void Button_OnOkQRLogin(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Button_OnOkQRLogin");
            // Reset to cancel so that success is recorded only when an account is later picked on
            // the Windows-user page.
            result = RESULT_CODE.RET_CANCEL;

            // The page switch comes first so that winUserPage.Init runs before SetUserInfo fills
            // the page further down.
            ChangeStatus(UI_STATUS.UI_WINDOWS_USER);
            lastAuthResponse.Clear();
            try
            {
                var userinfo = qrAuthPage!.GetAuthenticatedUserInfo();
                // Fills lastAuthResponse from the offline cache for the user the QR page
                // authenticated.
                QRAuthCtrl.LoadOfflineCache(userinfo, lastAuthResponse);
                Trace.WriteLine(oneGateAuthPage!.GetOneGateUserName(), " [Cache] Loaded the Desktop SSO cache.");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, " [Cache] Failed to load the Desktop SSO cache.");
                // If the cache cannot be loaded, a minimal succeeded reply with an empty user_info
                // is parsed and enable_personal_sso is set, so the Windows-user page still has a
                // response to work from.
                lastAuthResponse.ParseResponse("{\"result\":{\"succeeded\":true}, \"user_info\":{}}");
                lastAuthResponse.userDataObj.user_info.enable_personal_sso = true;
            }

            // The second argument is true on this QR path and false on the online path in
            // DoOneGateLogin.
            winUserPage!.SetUserInfo(lastAuthResponse, true);
        }

        private void Button_OnCancelQRLogin(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Button_OnCancelQRLogin");
            result = RESULT_CODE.RET_CANCEL;
            this.Close();
        }

        private void ChangeStatus(UI_STATUS status)
        {
            // Clears the frame before the switch below navigates to the new page.
            MainFrame.Navigate(null);
            // Button rules: the OS button follows enableOsLogin on every screen except
            // Windows-user and progress. The QR button can appear only on the user-name screen,
            // and the user-name button only on the QR and no-authenticator screens.
            switch (status)
            {
                case UI_STATUS.UI_ONEGATE_AUTH:
                    oneGateAuthPage!.Init();
                    MainFrame.Navigate(oneGateAuthPage);
                    ButtonAuthOS.Visibility = enableOsLogin ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    ButtonAuthQR.Visibility = enableQRLogin ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    ButtonAuthOneGate.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case UI_STATUS.UI_WINDOWS_USER:
                    winUserPage!.Init();
                    MainFrame.Navigate(winUserPage);
                    ButtonAuthOS.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthQR.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthOneGate.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case UI_STATUS.UI_QR_AUTH:
                    // The QR page is started with the name typed on the user-name page;
                    // Button_OnClickChangeQRLogin has already checked that this name is not empty.
                    qrAuthPage!.Init(oneGateAuthPage!.GetOneGateUserName());
                    MainFrame.Navigate(qrAuthPage);
                    ButtonAuthOS.Visibility = enableOsLogin ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    ButtonAuthQR.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthOneGate.Visibility = System.Windows.Visibility.Visible;
                    break;
                case UI_STATUS.UI_PROGRESS:
                    MainFrame.Navigate(progressPage);
                    ButtonAuthOS.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthQR.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthOneGate.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case UI_STATUS.UI_NO_AUTHENTICATOR:
                    if (noAuthenticatorPage == null)
                    {
                        noAuthenticatorPage = new NoAuthenticatorPage();
                    }
                    MainFrame.Navigate(noAuthenticatorPage);
                    ButtonAuthOS.Visibility = enableOsLogin ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    ButtonAuthQR.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthOneGate.Visibility = System.Windows.Visibility.Visible;
                    break;
                case UI_STATUS.UI_ONEGATE_CODE_AUTH:
                    oneGateCodeAuthPage!.Init();
                    MainFrame.Navigate(oneGateCodeAuthPage);
                    ButtonAuthOS.Visibility = enableOsLogin ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    ButtonAuthQR.Visibility = System.Windows.Visibility.Collapsed;
                    ButtonAuthOneGate.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }
        private void Button_OnClickChangeOSLogin(object sender, RoutedEventArgs e)
        {
            result = RESULT_CODE.RET_CANCEL;
            // Asks the parent process to switch to Windows login and closes; the result stays
            // cancel.
            Trace.WriteLine(ExecCtrlWrap.ResponseToParentProcess(SettingsCtrl.GetInstance().InstanceId, PwdMgrAuthenticator.Data.DesktopSsoAuthResponse.Result.CreateChangeWinLoginResponseJson()), "[Response] ChangeWinLoginResponse");
            this.Close();
        }
        private void Button_OnClickChangeQRLogin(object sender, RoutedEventArgs e)
        {
            // QR login needs a user name, so an empty one sends the user back to the name page
            // with a prompt.
            if (string.IsNullOrEmpty(oneGateAuthPage!.GetOneGateUserName()))
            {
                ChangeStatus(UI_STATUS.UI_ONEGATE_AUTH);
                oneGateAuthPage.SetErrorMessage(PwdMgrAuthenticator.Properties.Resources.RcStrMsgImputOneGateUsername, null);
                return;
            }
            // If DesktopSsoCtrlWrap reports no registered authenticator, the no-authenticator page
            // is shown instead of the QR page.
            if (DesktopSsoCtrlWrap.AuthenticatorIsNotRegisteredForAllUsers())
            {
                ChangeStatus(UI_STATUS.UI_NO_AUTHENTICATOR);
                return;
            }
            ChangeStatus(UI_STATUS.UI_QR_AUTH);
        }
        private void Button_OnClickChangeOneGateLogin(object sender, RoutedEventArgs e)
        {
            ChangeStatus(UI_STATUS.UI_ONEGATE_AUTH);
        }
        private void Link_OnClickChangeLoginType(object sender, RoutedEventArgs e, bool ctrlcode)
        {
            // A true ctrlcode moves to the control-code screen; false goes back to the normal
            // user-name screen.
            if (ctrlcode)
            {
                ChangeStatus(UI_STATUS.UI_ONEGATE_CODE_AUTH);
                return;
            }
            ChangeStatus(UI_STATUS.UI_ONEGATE_AUTH);
        }

        /// <summary>
        /// Read again on each access from the WPF window itself, unlike the process main-window
        /// handle used in Window_OnLoaded.
        /// </summary>
        nint WinHandle => new System.Windows.Interop.WindowInteropHelper(this).Handle;

        private async Task DoOneGateLogin(string method, string userid)
        {
            Trace.WriteLine("Start Desktop SSO ...");
            string onegate_userid = userid;
            var s = SettingsCtrl.GetInstance();
            // Resolved on the calling thread before the worker starts; the code path passes the
            // Password method type and the button path passes an empty string.
            string login_method = s.GetOneGateLoginMethod(method, onegate_userid);
            // The blocking native authentication call runs on the thread pool so the progress page
            // stays responsive; every page or result change inside goes through Dispatcher.Invoke.
            await Task.Run(() =>
            {
                try
                {
                    Trace.WriteLine(login_method, "LoginMethod");
                    var reqObj = new JObject();
                    reqObj["userid"] = onegate_userid;
                    reqObj["auth_method"] = login_method;
                    var requestStr = JsonConvert.SerializeObject(reqObj, Formatting.None);
                    Trace.WriteLine(requestStr, "Request");
                    var responseBuffer = new System.Text.StringBuilder();
                    Trace.WriteLine(DesktopSsoCtrlWrap.DesktopSsoAuthentication(requestStr, responseBuffer), " DesktopSsoAuthentication call");
                    if (DebugCtrl.OutputDetailData)
                    {
                        Trace.WriteLine(responseBuffer, " [Detail] Response");
                    }
                    // Cleared before parsing so no field from an earlier attempt carries over.
                    lastAuthResponse.Clear();
                    lastAuthResponse.ParseResponse(responseBuffer.ToString());
                    if (DebugCtrl.OutputDebugLog)
                    {
                        Trace.WriteLine(lastAuthResponse.result.ToJson(), " DesktopSsoAuthentication result");
                    }
                    // Branches are checked in order: a succeeded reply still fails unless
                    // enable_desktop_sso is set. A change_win_login reply is forwarded as is, an
                    // is_canceled reply closes quietly, and any other reply throws with its own
                    // message.
                    if (lastAuthResponse.result.succeeded)
                    {
                        if (!lastAuthResponse.userDataObj.user_info.enable_desktop_sso)
                        {
                            throw new Exception(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgDisableDesktopSso);
                        }
                        Dispatcher.Invoke(() =>
                        {
                            result = RESULT_CODE.RET_CANCEL;
                            ChangeStatus(UI_STATUS.UI_WINDOWS_USER);
                            winUserPage!.SetUserInfo(lastAuthResponse, false);
                        });
                    }
                    else if (lastAuthResponse.result.change_win_login)
                    {
                        // Forwards the raw reply buffer to the parent, not JSON rebuilt from
                        // lastAuthResponse.
                        Trace.WriteLine(ExecCtrlWrap.ResponseToParentProcess(SettingsCtrl.GetInstance().InstanceId, responseBuffer.ToString()), "[Response] ResponseToParentProcess");
                        Dispatcher.Invoke(() =>
                        {
                            result = RESULT_CODE.RET_CANCEL;
                            this.Close();
                        });
                    }
                    else if (lastAuthResponse.result.is_canceled)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            result = RESULT_CODE.RET_CANCEL;
                            this.Close();
                        });
                    }
                    else
                    {
                        throw new Exception(lastAuthResponse.result.message);
                    }
                }
                catch (Exception ex)
                {
                    // Catches every failure, including the two exceptions thrown above, marks the
                    // result failed and shows the error on the user-name page.
                    Dispatcher.Invoke(() =>
                    {
                        result = RESULT_CODE.RET_FAILED;
                        ChangeStatus(UI_STATUS.UI_ONEGATE_AUTH);
                        oneGateAuthPage!.SetErrorMessage(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgOneGateLogin, ex.Message);
                    });
                }
            });
            // Runs after the worker finishes, whatever the branch taken, and refocuses this
            // window.
            UtilWrap.FocusWindow(WinHandle);
        }

        private void DoOneGateCodeLogin()
        {
            Trace.WriteLine("Start Code Login ...");
            var onegate_userid = oneGateCodeAuthPage!.GetOneGateUserName();
            var ctrl_code = oneGateCodeAuthPage.GetOneGateCtrlCode();
            var compname = oneGateCodeAuthPage.GetCompName();

            try
            {
                JObject codeAuthInfo;
                // CodeAuthCtrl.IsValid checks the computer name, user name and control code
                // together and returns the details in codeAuthInfo.
                bool valid = CodeAuthCtrl.IsValid(new JObject
                {
                    { "compname", compname },
                    { "onegate_userid", onegate_userid },
                    { "ctrl_code", ctrl_code }
                }, out codeAuthInfo);
                if (!valid)
                {
                    throw new Exception(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgInvalidCodeAuth);
                }
                // A missing ctrl_code_type gives an empty string, which matches neither branch and
                // ends in the invalid-code error.
                var ctrlCodeType = JsonDataCtrl.GetString(codeAuthInfo, "ctrl_code_type", string.Empty);
                if (ctrlCodeType == "user")
                {
                    // A "user" code stores a temporary password with the code's expiration and
                    // then runs the normal login with the Password method; the progress page stays
                    // on screen while it runs.
                    DesktopSsoCtrlWrap.SetTempPassword(JsonConvert.SerializeObject(new JObject
                    {
                        { "onegate_userid", onegate_userid },
                        { "expiration", codeAuthInfo["expiration"] }
                    }, Formatting.None));
                    codeErrorCount = 0;
                    _ = DoOneGateLogin(SettingsCtrl.Instance.OneGateLoginMethodType.Password, onegate_userid);
                }
                else if (ctrlCodeType == "comp")
                {
                    codeErrorCount = 0;
                    // A "comp" code asks for confirmation and stores the deactivation code only on
                    // Yes; the window closes as cancel whichever answer is given.
                    if (MsgBoxWindow.ShowDeactivationCodeConfirmMessageBox(this, 30) == MessageBoxResult.Yes)
                    {
                        Trace.WriteLine("Yes", " Confirmation of Deactivation Code.");
                        Trace.WriteLine(valid, " Stop the Windows sign-in feature.");
                        DesktopSsoCtrlWrap.SetDeactivationCode(JsonConvert.SerializeObject(new JObject
                        {
                            { "expiration", codeAuthInfo["expiration"] }
                        }, Formatting.None));
                    }
                    else
                    {
                        Trace.WriteLine("No", " Confirmation of Deactivation Code.");
                    }
                    result = RESULT_CODE.RET_CANCEL;
                    this.Close();
                }
                else
                {
                    throw new Exception(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgInvalidCodeAuth);
                }
            }
            catch (Exception ex)
            {
                // Each failure adds one: the 9th failure shows the code screen again with the
                // error, while the 10th reaches MAX_CODE_TRY_COUNT and closes as cancel rather
                // than failed.
                codeErrorCount++;
                Trace.WriteLine(ex.Message, "Code error - " + codeErrorCount.ToString());
                if (codeErrorCount >= MAX_CODE_TRY_COUNT)
                {
                    Trace.WriteLine(" Many code errors have occurred.");
                    result = RESULT_CODE.RET_CANCEL;
                    this.Close();
                    return;
                }

                result = RESULT_CODE.RET_FAILED;
                ChangeStatus(UI_STATUS.UI_ONEGATE_CODE_AUTH);
                oneGateCodeAuthPage.SetErrorMessage(PwdMgrAuthenticator.Properties.Resources.RcStrErrMsgOneGateLogin, ex.Message);
            }
        }

        /// <summary>
        /// Meant to be read after the window closes; while it is still open the value may be an
        /// intermediate one such as RET_FAILED.
        /// </summary>
        public RESULT_CODE GetResult()
        {
            return result;
        }

        private void Mouse_OnDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a single left-button press starts a drag, so double clicks do not.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.ClickCount == 1)
            {
                this.DragMove();
            }
        }
    }
}
