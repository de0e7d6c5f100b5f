/*
 * Exercises the desktop sign-in helpers: the settings parser reading command-line switches and
 * core.json, the sign-in call and its JSON response, the QR code for offline sign-in, the offline
 * cache's expiry, control codes, and the choice of login method. Each test writes its JSON
 * fixtures with StubFolder.Write before calling the code under test, and the using declaration
 * disposes the stub when the test ends. Some tests call SignIn for the test user and ignore its
 * result, so the QR and offline-cache checks that follow run after a sign-in of the same user.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using PwdMgrAuthenticator.Data;
using PwdMgrAuthenticator.Properties;
using PwdMgrCsCore.Data;
using WrapForCS;
using Xunit;

namespace Security.Tests.PwdMgrAuthenticator
{
    public class AuthenticatorTests
    {
        /// <summary>
        /// Unix seconds, set once when the class is first used; fixtures place expiries relative to
        /// it, so Now + 3600 stays valid for the hour and Now - 60 is already past.
        /// </summary>
        private static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>A OneGate user with Windows sign-in licensed, one managed account and a week of offline sign-in.</summary>
        private static JObject User() => JObject.Parse(@"{ ""smarton_user_id"": ""alice"", ""employee_id"": ""E-1"", ""password"": ""pw"",
            ""last_updated"": 1700000000, ""onegate_license"": { ""pc_login"": true }, ""common"": { ""offline_login_expiration"": 7 },
            ""os_sso"": { ""win"": [ { ""id"": 1, ""uuid"": ""u-1"", ""username"": ""CORP\\alice"", ""password"": ""enc"" } ] } }");

        /// <summary>
        /// Sends a request naming the user with the default auth method to the native wrapper and
        /// returns whatever it wrote into the StringBuilder, which the tests parse with
        /// DesktopSsoAuthResponse.ParseResponse.
        /// </summary>
        private static string SignIn(string userid)
        {
            var sb = new StringBuilder();
            DesktopSsoCtrlWrap.DesktopSsoAuthentication("{\"userid\":\"" + userid + "\",\"auth_method\":\"default\"}", sb);
            return sb.ToString();
        }

        [Fact]
        public void InitReadsTheCommandLineAndTheLastUserOfTheWindowsAccount()
        {
            using var stub = new StubFolder();
            // core.json turns on QR login and temporary passwords and maps the Windows account to
            // its last signed-in user; it sets no deactivation-code flag, and EnableDeactiveCode
            // is expected to stay false.
            stub.Write("core.json", new JObject { ["qr_login"] = true, ["user_temp_password"] = true, ["last_login_users"] = new JObject { [@"CORP\alice"] = "alice" } });
            var settings = new SettingsCtrl.Instance();

            // The Windows user id arrives as Base64 of its UTF-8 bytes and is expected back
            // decoded, and "--auto-win-login=1" is expected to become EXACTLY_MATCH.
            Assert.True(settings.Init(new[] { "--instance-id=pipe-1", "--win-user-id=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(@"CORP\alice")),
                "--win-user-sid=S-1-5-21-1", "--enable-win-login", "--onegate-login-method=pwd", "--auto-win-login=1" }));

            Assert.Equal(("pipe-1", @"CORP\alice", "S-1-5-21-1", "pwd", "alice"),
                (settings.InstanceId, settings.WinUserId, settings.WinUserSid, settings.OneGateLoginMethod, settings.LastLoggedinOneGateUserId));
            Assert.Equal((true, true, true, false), (settings.EnableWinLogin, settings.EnableQRLogin, settings.EnableTempPassword, settings.EnableDeactiveCode));
            Assert.Equal(SettingsCtrl.Instance.AUTO_WIN_LOGIN_TYPE.EXACTLY_MATCH, settings.AutoWinLogin);
            // With only --enable-win-login, Init returns false, so it needs at least one of the
            // switches given above.
            Assert.False(new SettingsCtrl.Instance().Init(new[] { "--enable-win-login" }));
        }

        [Fact]
        public void OnlineSignInSendsTheResponseWithTheChosenAccount()
        {
            using var stub = new StubFolder();
            stub.Write("users/alice.json", User());
            var response = new DesktopSsoAuthResponse();

            // The user file has the pc_login licence, so the parsed user info reports desktop SSO
            // as enabled.
            Assert.True(response.ParseResponse(SignIn("alice")));
            Assert.True(response.result.succeeded && response.userDataObj.user_info.enable_desktop_sso);
            // The response carries no selection of its own; the caller sets selectedAccount, here
            // the first managed account, before GetResponseJson.
            response.selectedAccount = new DesktopSsoAuthResponse.DesktopAccount { accountInfo = response.userDataObj.os_sso_data.accounts[0] };

            var sent = JObject.Parse(response.GetResponseJson());
            Assert.True((bool)sent["result"]["succeeded"]);
            Assert.Equal(@"CORP\alice", (string)sent["selected_desktop_account"]["username"]);
            // is_psersonal is expected false for an account taken from os_sso_data.
            Assert.False((bool)sent["selected_desktop_account"]["is_psersonal"]);
        }

        [Fact]
        public void FailedOrSwitchedSignInSendsNoAccount()
        {
            using var stub = new StubFolder();
            var response = new DesktopSsoAuthResponse();

            // No user file exists, yet ParseResponse still returns true: the failure is carried
            // inside result, with a message naming the user.
            Assert.True(response.ParseResponse(SignIn("nobody")));
            Assert.False(response.result.succeeded);
            Assert.Contains("nobody", response.result.message);
            response.selectedAccount = new DesktopSsoAuthResponse.DesktopAccount { accountInfo = new OsAccountData.AccountInfo { username = "x" } };
            // With a failed result, GetResponseJson returns an empty string even though an account
            // is selected.
            Assert.Equal(string.Empty, response.GetResponseJson());

            // The change-login response parses as not succeeded, canceled and asking to switch to
            // Windows sign-in.
            Assert.True(response.ParseResponse(DesktopSsoAuthResponse.Result.CreateChangeWinLoginResponseJson()));
            Assert.Equal((false, true, true), (response.result.succeeded, response.result.is_canceled, response.result.change_win_login));
        }

        [Fact]
        public void OfflineQrSignInEncryptsThePinForTheDevice()
        {
            using var stub = new StubFolder();
            // The device holds an RSA key pair; its public key goes into the user file so the QR
            // secret can be encrypted for it.
            using var device = new DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance();
            var user = User();
            // The second entry has no apid, and GetAuthenticators is expected to drop it, leaving
            // only ap-1.
            user["authenticators"] = new JArray
            {
                new JObject { ["apid"] = "ap-1", ["nickname"] = "phone", ["publicKey"] = device.ExportRSAPublicKeyBase64() },
                new JObject { ["nickname"] = "no apid" },
            };
            stub.Write("users/alice.json", user);
            SignIn("alice");

            Assert.True(QRAuthCtrl.GetAuthenticators("alice", out _, out var devices));
            Assert.Equal("ap-1", Assert.Single(devices).apid);
            // CreateQRString returns Base64 of gzip-compressed JSON, so it is uncompressed before
            // parsing; the expiry is Now + 300, five minutes ahead.
            var qr = JObject.Parse(DesktopSsoDataCtrl.GzipCtrl.UncompressFromBase64(QRAuthCtrl.CreateQRString(devices, "123456", Now + 300)));
            var secret = (JObject)Assert.Single((JArray)qr["secret"]);
            // Decryption takes the device, its apid, the encrypted pin and the QR's expiration,
            // and must give back 123456.
            Assert.Equal("123456", DesktopSsoDataCtrl.QRMessage.Pin.DecryptionWithEasyAES(device, "ap-1", (string)secret["pin"], (long)qr["expiration"]));
            // A user with no file yields false.
            Assert.False(QRAuthCtrl.GetAuthenticators("bob", out _, out _));
        }

        /// <summary>
        /// Rows: a 7-day expiry opens a cache 6 days old but not one 8 days old; an expiry of 0
        /// does not open even a cache written at Now.
        /// </summary>
        [Theory]
        [InlineData(7, 6, true)]
        [InlineData(7, 8, false)]
        [InlineData(0, 0, false)]
        public void OfflineCacheOpensWithinItsExpiryAndIsDeletedPastIt(int expirationDays, int daysOld, bool opens)
        {
            using var stub = new StubFolder();
            var user = User();
            // Ages the data by whole days, for example 6 days is Now - 518400 seconds.
            user["last_updated"] = Now - daysOld * 86400L;
            user["common"]["offline_login_expiration"] = expirationDays;
            stub.Write("users/alice.json", user);
            SignIn("alice");
            var userInfo = new JObject { ["userid"] = "alice" }.ToString();
            var response = new DesktopSsoAuthResponse();

            // A cache that will not open shows up as an exception from LoadOfflineCache, which
            // Record.Exception captures instead of failing the test.
            var error = Record.Exception(() => QRAuthCtrl.LoadOfflineCache(userInfo, response));

            Assert.Equal(opens, error == null);
            // The native cache call must agree with the managed load on every row.
            Assert.Equal(opens, DesktopSsoCtrlWrap.GetDesktopSsoOfflineCache(userInfo, new StringBuilder()));
            if (opens)
            {
                Assert.Equal(@"CORP\alice", Assert.Single(response.userDataObj.os_sso_data.accounts).username);
            }
        }

        /// <summary>
        /// Three control codes: one for the test user, one for this machine, and a user code that
        /// expired a minute before Now.
        /// </summary>
        private static StubFolder CtrlCodes()
        {
            var stub = new StubFolder();
            stub.Write("core.json", new JObject
            {
                ["ctrl_codes"] = new JArray
                {
                    new JObject { ["code"] = "USER-0001", ["type"] = "user", ["onegate_userid"] = "alice", ["expiration"] = Now + 3600 },
                    new JObject { ["code"] = "COMP-0001", ["type"] = "comp", ["compname"] = Environment.MachineName, ["expiration"] = Now + 3600 },
                    new JObject { ["code"] = "OLD0-0001", ["type"] = "user", ["onegate_userid"] = "alice", ["expiration"] = Now - 60 },
                },
            });
            return stub;
        }

        /// <summary>
        /// The machine name and user id always match the fixtures, so only the code decides the
        /// result.
        /// </summary>
        private static JObject CodeRequest(string code) =>
            new JObject { ["compname"] = Environment.MachineName, ["onegate_userid"] = "alice", ["ctrl_code"] = code };

        [Fact]
        public void ValidControlCodeKeepsItsTypeAndShowsItsExpiry()
        {
            using var stub = CtrlCodes();

            Assert.True(CodeAuthCtrl.IsValid(CodeRequest("USER-0001"), out var res));
            Assert.Equal(("user", Now + 3600), ((string)res["ctrl_code_type"], (long)res["expiration"]));
            // expiration_str is the expiry as local time in yyyy/MM/dd HH:mm:ss.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(Now + 3600).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss"), (string)res["expiration_str"]);
        }

        [Fact]
        public void RejectedControlCodeReturnsFalseAndAnExpiredOneThrowsItsMessage()
        {
            using var stub = CtrlCodes();

            // An unknown code returns false without throwing; an expired one throws an Exception
            // carrying the resource message instead.
            Assert.False(CodeAuthCtrl.IsValid(CodeRequest("WRNG-0001"), out _));
            var ex = Assert.Throws<Exception>(() => CodeAuthCtrl.IsValid(CodeRequest("OLD0-0001"), out _));
            Assert.Equal(Resources.RcStrErrMsgCodeAuthExpired, ex.Message);
        }

        /// <summary>
        /// Rows: with no active temporary password, the configured method stays, an explicit
        /// request such as pwd wins over an empty setting, and empty with empty gives
        /// defaultWithoutPwd; with one active, authenticator and a face request fall back to
        /// default while pwd stays.
        /// </summary>
        [Theory]
        [InlineData("authenticator", "", false, "authenticator")]
        [InlineData("", "", false, "defaultWithoutPwd")]
        [InlineData("authenticator", "", true, "default")]
        [InlineData("pwd", "", true, "pwd")]
        [InlineData("", "face", true, "default")]
        [InlineData("", "pwd", false, "pwd")]
        public void LoginMethodFollowsTheTemporaryPassword(string configured, string requested, bool tempActive, string expected)
        {
            using var stub = new StubFolder();
            // temp_passwords maps the user to an expiry: Now + 600 is active, Now - 600 has
            // lapsed.
            stub.Write("core.json", new JObject { ["temp_passwords"] = new JObject { ["alice"] = Now + (tempActive ? 600 : -600) } });
            var settings = new SettingsCtrl.Instance { OneGateLoginMethod = configured };

            Assert.Equal(expected, settings.GetOneGateLoginMethod(requested, "alice"));
        }
    }
}
