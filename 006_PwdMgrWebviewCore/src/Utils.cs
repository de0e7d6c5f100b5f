/*
 * Static helpers for a WebView2-based login window. They test URLs for path fragments, build the
 * headers added to outgoing requests, test cookie names, create cookies, and turn a failed
 * navigation into a localized message. The agent header value is fetched through WrapForCS the
 * first time it succeeds and kept in a static field for later calls. GetXHttpRequestFilterHost
 * returns a fixed list of https wildcard patterns.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Linq;
using System.Text;
using PwdMgrWebviewCore.Properties;

namespace PwdMgrWebviewCore
{
    internal class Utils
    {
        /// <summary>
        /// Empty means not fetched yet; GetUserAgentValue fills it on the first successful fetch.
        /// </summary>
        private static string USER_AGENT_VALUE = string.Empty;

        private static string[] TENANT_DOMAIN_LIST = { 
            "https://*.tenant-a.example/*", 
            "https://*.tenant-b.example/*", 
            "https://*.tenant-c.example/*" };

        /// <summary>
        /// Two lowercase hex digits per byte, with no separators: { 0x0A, 0xFF } gives "0aff", and
        /// an empty array gives an empty string.
        /// </summary>
        public static string ByteToHexString(byte[] b)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
            {
                sb.Append(string.Format("{0:x2}", b[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// These are plain case-sensitive substring tests, so a fragment can match anywhere, even
        /// in a query string. Every URL that IsLoginUrl accepts is accepted here too, plus the
        /// password API path.
        /// </summary>
        public static bool IsRecordUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }
            if (url.Contains("/idp/login"))
            {
                return true;
            }
            if (url.Contains("/idp/api/password"))
            {
                return true;
            }
            return false;
        }

        public static bool IsLoginUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }
            if (url.Contains("/idp/login"))
            {
                return true;
            }
            return false;
        }

        public static string GetUserAgentValue()
        {
            if (string.IsNullOrEmpty(USER_AGENT_VALUE))
            {
                StringBuilder sb = new StringBuilder();
                // When WrapForCS reports failure, nothing is cached and an empty string is
                // returned, so the next call tries again.
                if (WrapForCS.OneGateCtrlWrap.CreateWebAPIUserAgent(sb))
                {
                    USER_AGENT_VALUE = sb.ToString();
                }
            }
            return USER_AGENT_VALUE;
        }

        public static void SetXHttpRequestHeaders(CoreWebView2HttpRequestHeaders headers, Options opt)
        {
            // If the agent string could not be fetched, the header is still set, with an empty
            // value.
            headers.SetHeader("X-SmartOn-Agent", GetUserAgentValue());
        }

        public static void SetXHttpRequestDesktopSsoHeaders(CoreWebView2HttpRequestHeaders headers, Options opt)
        {
            //Header追加
            headers.SetHeader("X-PwdMgr-DesktopSSO", "true");
            // The three values are sent as stored; IsValidParameters requires the user id and APID
            // whenever the auth method is set.
            headers.SetHeader("X-PwdMgr-DesktopSSO-AuthMethod", opt.DesktopSsoAuthMethod);
            headers.SetHeader("X-PwdMgr-DesktopSSO-UserID", opt.DesktopSsoUserId);
            headers.SetHeader("X-PwdMgr-DesktopSSO-APID", opt.DesktopSsoApid);
        }

        // X-PwdMgr-Webview-*ヘッダの付与を送信する条件[Idp-URL判定]
        public static string[] GetXHttpRequestFilterHost()
        {
            // The same array instance is returned every time, so a caller that writes into it
            // changes the list for every later call.
            return TENANT_DOMAIN_LIST;
        }

        public static bool IsOneGateCookie(string name, string value)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
            {
                return false;
            }
            // The name match ignores case, so IDP.SESSION counts too; a cookie with an empty value
            // is rejected even when its name matches.
            return (string.Compare(name, "idp.session", true) == 0);
        }

        public static bool IsPeXCookie(string name, string value)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Same rule as IsOneGateCookie, for a different cookie name.
            return (string.Compare(name, "__tw_esession", true) == 0);
        }

        public static void AddCookie(CoreWebView2 coreWebView2, string name, string value,
                                        string domain, string path, DateTime? expires)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty or null name returns without touching the cookie manager.
                return;
            }
            CoreWebView2Cookie cookie = coreWebView2.CookieManager.CreateCookie(name, value, domain, path);
            // Every cookie added here is HTTP-only, secure and SameSite Strict, whatever the
            // caller passes. Without expires, the expiry is left as CreateCookie set it.
            cookie.IsHttpOnly = true;
            cookie.IsSecure = true;
            if (expires.HasValue)
            {
                cookie.Expires = expires.Value;
            }
            cookie.SameSite = CoreWebView2CookieSameSiteKind.Strict;
            coreWebView2.CookieManager.AddOrUpdateCookie(cookie);
        }

        public static string GetHttpErrorMessage(CoreWebView2NavigationCompletedEventArgs e)
        {
            var sb = new StringBuilder();
            // HTTPエラーの原因の解説をResource化にする
            switch (e.WebErrorStatus)
            {
                case CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect:
                    sb.Append(Resources.RsStrHttpErrCertificateCommonNameIsIncorrect);
                    break;

                case CoreWebView2WebErrorStatus.CertificateExpired:
                    sb.Append(Resources.RsStrHttpErrCertificateExpired);
                    break;

                case CoreWebView2WebErrorStatus.ClientCertificateContainsErrors:
                    sb.Append(Resources.RsStrHttpErrClientCertificateContainsErrors); 
                    break;

                case CoreWebView2WebErrorStatus.CertificateRevoked:
                    sb.Append(Resources.RsStrHttpErrCertificateRevoked);
                    break;

                case CoreWebView2WebErrorStatus.CertificateIsInvalid:
                    sb.Append(Resources.RsStrHttpErrCertificateIsInvalid);
                    break;

                case CoreWebView2WebErrorStatus.ServerUnreachable:
                    sb.Append(Resources.RsStrHttpErrServerUnreachable);
                    break;

                case CoreWebView2WebErrorStatus.Timeout:
                    sb.Append(Resources.RsStrHttpErrTimeout);
                    break;

                case CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse:
                    sb.Append(Resources.RsStrHttpErrErrorHttpInvalidServerResponse);
                    break;

                case CoreWebView2WebErrorStatus.ConnectionAborted:
                    sb.Append(Resources.RsStrHttpErrConnectionAborted);
                    break;

                case CoreWebView2WebErrorStatus.ConnectionReset:
                    sb.Append(Resources.RsStrHttpErrConnectionReset);
                    break;

                case CoreWebView2WebErrorStatus.Disconnected:
                    sb.Append(Resources.RsStrHttpErrDisconnected);
                    break;

                case CoreWebView2WebErrorStatus.CannotConnect:
                    sb.Append(Resources.RsStrHttpErrCannotConnect);
                    break;

                case CoreWebView2WebErrorStatus.HostNameNotResolved:
                    sb.Append(Resources.RsStrHttpErrHostNameNotResolved);
                    break;

                case CoreWebView2WebErrorStatus.OperationCanceled:
                    sb.Append(Resources.RsStrHttpErrOperationCanceled);
                    break;

                case CoreWebView2WebErrorStatus.RedirectFailed:
                    sb.Append(Resources.RsStrHttpErrRedirectFailed);
                    break;

                case CoreWebView2WebErrorStatus.UnexpectedError:
                    sb.Append(Resources.RsStrHttpErrUnexpectedError);
                    break;

                case CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired:
                    sb.Append(Resources.RsStrHttpErrValidAuthenticationCredentialsRequired);
                    break;

                case CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired:
                    sb.Append(Resources.RsStrHttpErrValidProxyAuthenticationRequired);
                    break;

                // Unknown and any status not listed here share the same text.
                case CoreWebView2WebErrorStatus.Unknown:
                    sb.Append(Resources.RsStrHttpErrUnknown);
                    break;
                default:
                    sb.Append(Resources.RsStrHttpErrUnknown);
                    break;
            }
            // The status code is added only when it is positive. A Timeout with code 0 gives just
            // the timeout text; with code 504 it gives that text followed by " (HTTP Status code:
            // 504)".
            if (e.HttpStatusCode > 0)
            {
                sb.Append(" (HTTP Status code: ");
                sb.Append(e.HttpStatusCode);
                sb.Append(")");
            }
            return sb.ToString();
        }

        public static string GetClientCertNotfoundErrorMessage(CoreWebView2NavigationCompletedEventArgs e)
        {
            var sb = new StringBuilder();
            // Always starts with the fixed certificate-not-found text, whatever WebErrorStatus
            // says, and uses the same status suffix as GetHttpErrorMessage.
            sb.Append(Resources.RsStrHttpErrClientCertificateNotfound);
            if (e.HttpStatusCode > 0)
            {
                sb.Append(" (HTTP Status code: ");
                sb.Append(e.HttpStatusCode);
                sb.Append(")");
            }
            return sb.ToString();
        }
    }
}
