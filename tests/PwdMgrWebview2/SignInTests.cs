/*
 * Covers the sign-in helper's command-line parsing and validation through OptionCtrl and Options,
 * and the delivery of an AuthResponse as JSON over a named pipe to a parent process. Also covers
 * the Utils checks that classify URLs and session cookies. SendToParent plays the parent: it opens
 * a uniquely named inbound pipe server, reads until the client closes, and parses the text as
 * JSON. Options always come from Parse, which asserts that OptionCtrl.Parse reported success.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PwdMgrWebview2;
using PwdMgrWebviewCore;
using Xunit;

namespace Security.Tests.PwdMgrWebview2
{
    public class SignInTests
    {
        private static Options Parse(params string[] args)
        {
            var options = new Options();
            Assert.True(OptionCtrl.Parse(args, options));
            return options;
        }

        private static async Task<JObject> SendToParent(AuthResponse response)
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives each call its own pipe, so
            // tests running in parallel cannot collide; the name travels through --session-id, so
            // option parsing is on the path too.
            var pipe = "pwdmgr-test-" + Guid.NewGuid().ToString("N");
            var options = Parse("--session-id=" + pipe);
            // The server exists before SendResponse runs so the client has something to connect
            // to; reading runs on another task because ReadToEnd only returns once the client side
            // closes.
            using var server = new NamedPipeServerStream(pipe, PipeDirection.In);
            var received = Task.Run(() =>
            {
                server.WaitForConnection();
                return new StreamReader(server).ReadToEnd();
            });
            Assert.True(response.SendResponse(options.SessionId));
            return JObject.Parse(await received);
        }

        [Fact]
        public async Task SignInResultIsDeliveredToTheParentPipe()
        {
            var options = Parse("--base-url=https://idp.tenant-a.example/", "--saml-binding=post",
                "--saml-entity-id=https://idp.tenant-a.example/entity", "--saml-request=\"PHNhbWxwOkF1dGhuUmVxdWVzdC8+\"",
                "--saml-url=https://sp.example/saml/acs");
            options.IsValidParameters();
            // With no desktop-SSO options given, EnableDesktopSso must be false.
            Assert.False(options.EnableDesktopSso());

            var response = new AuthResponse { onegate_session = "og-session", pex_session = "pex-session" };
            Assert.True(response.IsCompleted());
            // The later success call must override this failure, so the JSON shows result true,
            // status 200 and no err_reason.
            response.SetResultOfFailure(500, "earlier error");
            response.SetResultOfSuccess();

            // Trace output is captured during the send so the test can check that the session
            // value never reaches the log.
            var log = new StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(listener);
            JObject json;
            // The listener is removed in finally so a failing send does not leave it attached to
            // the process-wide Trace listeners seen by other tests.
            try { json = await SendToParent(response); }
            finally { System.Diagnostics.Trace.Listeners.Remove(listener); }
            Assert.DoesNotContain("og-session", log.ToString());
            Assert.True((bool)json["result"]);
            Assert.Equal(200, (int)json["http_status"]);
            Assert.Equal("og-session", (string)json["onegate_session"]);
            Assert.Equal("pex-session", (string)json["pex_session"]);
            Assert.Null(json["err_reason"]);
        }

        [Fact]
        public async Task FailedSignInReachesTheParentWithItsStatusAndReason()
        {
            // With only one session set, IsCompleted is false; the failure status and reason must
            // still reach the parent alongside call_web_api.
            var response = new AuthResponse { onegate_session = "og-session", call_web_api = true };
            Assert.False(response.IsCompleted());
            response.SetResultOfFailure(403, "forbidden");

            var json = await SendToParent(response);
            Assert.False((bool)json["result"]);
            Assert.True((bool)json["call_web_api"]);
            Assert.Equal(403, (int)json["http_status"]);
            Assert.Equal("forbidden", (string)json["err_reason"]);
        }

        /// <summary>
        /// Surrounding quotes are stripped and a doubled quote inside becomes one; an unclosed
        /// leading quote is just dropped, and quotes inside an unquoted value stay.
        /// </summary>
        [Theory]
        [InlineData("--base-url=\"a\"\"b\"", "a\"b")]
        [InlineData("--base-url=\"open", "open")]
        [InlineData("--base-url=\"in\"side\"", "in\"side")]
        [InlineData("--base-url=", "")]
        [InlineData("--base-url=plain\"text", "plain\"text")]
        public void OptionValuesAreUnquoted(string arg, string expected)
        {
            Assert.Equal(expected, Parse(arg).BaseUrl);
        }

        [Fact]
        public void UnknownOptionsAreIgnoredAndTheLastRepeatWins()
        {
            // "--unknown=1" is skipped, "session-id=third" lacks the leading dashes and is
            // ignored, and of the two valid repeats the later one wins.
            var options = Parse("--unknown=1", "--session-id=first", "--session-id=second", "session-id=third");
            Assert.Equal("second", options.SessionId);
        }

        [Theory]
        [InlineData("", "", "", true)]
        [InlineData("password", "user", "apid", true)]
        [InlineData("password", "", "apid", false)]
        [InlineData("password", "user", "", false)]
        public void DesktopSsoNeedsUserAndApid(string method, string user, string apid, bool valid)
        {
            // EnableDesktopSso follows only whether an auth method is given; once it is,
            // IsValidParameters also needs both user id and apid or it throws.
            var options = Parse("--base-url=https://b", "--saml-binding=POST", "--saml-entity-id=e", "--saml-request=r",
                "--saml-url=https://s", "--desktopsso-auth-method=" + method, "--desktopsso-userid=" + user, "--desktopsso-apid=" + apid);
            var error = Record.Exception(() => options.IsValidParameters());
            Assert.Equal(valid, error == null);
            Assert.Equal(method.Length > 0, options.EnableDesktopSso());
        }

        [Theory]
        [InlineData("--saml-binding=GET")]
        [InlineData("--saml-url=")]
        public void SamlParametersAreRequired(string bad)
        {
            // The bad argument comes last so it replaces the valid value before it; the earlier
            // test shows lower-case "post" is accepted, but GET or an empty SAML url is not.
            var options = Parse("--base-url=https://b", "--saml-binding=POST", "--saml-entity-id=e", "--saml-request=r", "--saml-url=https://s", bad);
            var error = Assert.ThrowsAny<Exception>(() => options.IsValidParameters());
            Assert.Equal("The parameters are invalid.", error.Message);
        }

        [Theory]
        [InlineData("https://idp.example/idp/login?x=1", true, true)]
        [InlineData("https://idp.example/idp/api/password", false, true)]
        [InlineData("https://idp.example/portal", false, false)]
        [InlineData("", false, false)]
        public void LoginAndRecordedUrls(string url, bool login, bool record)
        {
            // A login URL also counts as recorded, the api/password path is recorded but not a
            // login, and the portal path and the empty string are neither.
            Assert.Equal(login, Utils.IsLoginUrl(url));
            Assert.Equal(record, Utils.IsRecordUrl(url));
        }

        [Theory]
        [InlineData("IDP.Session", "v", true, false)]
        [InlineData("__TW_ESESSION", "v", false, true)]
        [InlineData("idp.session", "", false, false)]
        [InlineData("other", "v", false, false)]
        public void SessionCookies(string name, string value, bool oneGate, bool pex)
        {
            // Each name matches only its own check, and an empty value fails even for a
            // OneGate-style name.
            Assert.Equal(oneGate, Utils.IsOneGateCookie(name, value));
            Assert.Equal(pex, Utils.IsPeXCookie(name, value));
        }
    }
}
