/*
 * Builds the opening request of a SAML login for a WebView2 control and only builds it, not sends
 * it. The body is form-encoded and carries SAMLRequest and RelayState. It is addressed to the
 * configured SAML URL, and the configured binding is used as the HTTP method.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Text;
using System.Web;

// Webview2からのHTTPリクエストのHandle処理
// 　・ログイン処理
namespace PwdMgrWebviewCore
{
    internal class OneGateWebAPI
    {
        public OneGateWebAPI() { }

        public CoreWebView2WebResourceRequest SAMLLoginRequest(CoreWebView2 coreWebView2, Options opt)
        {
            // SAML認証URL
            string address = opt.SamlUrl;
            // バインディング
            string method = opt.SamlBinding;

            // バイナリデータ生成
            MemoryStream postBody = new MemoryStream();
            // SAMLRequestパラメータ取得
            postBody.Write(Encoding.UTF8.GetBytes("SAMLRequest="));
            // UrlEncode turns spaces into '+' and escapes '&' and '=', so a value cannot split the
            // form fields; for example abc+1 becomes SAMLRequest=abc%2b1.
            postBody.Write(Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(opt.SamlRequest)));
            // RelayStateパラメータ取得
            postBody.Write(Encoding.UTF8.GetBytes("&RelayState="));
            // RelayState carries SamlEntityId; there is no separate relay value.
            postBody.Write(Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(opt.SamlEntityId)));
            // WebView2 reads the body from the stream's position, so rewind it after writing.
            postBody.Seek(0, SeekOrigin.Begin);
            // POST要求作成
            CoreWebView2WebResourceRequest request = coreWebView2.Environment.CreateWebResourceRequest(
                                                        address,
                                                        method,
                                                        postBody,
                                                        "Content-Type: application/x-www-form-urlencoded");
            // Header追加
            request.Headers.SetHeader("Referer", address);
            return request;
        }

        public void NavigationCompleted(CoreWebView2NavigationCompletedEventArgs e)
        {
        }
    }
}
