/*
 * Tests the settings controller's session check against JSON files written into a temporary
 * folder: session.json names the signed-in user id, and users/<id>.json holds that user's name,
 * employee id and flags. Each test writes the files first, then constructs SettingsCtrl.Instance,
 * then calls CheckOneGateStatus several times. Each result depends on what earlier calls left
 * behind, such as the retry count or the previously seen user.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using PwdMgrSettings.Data;
using Xunit;
using WrapForCS;
using SESSION_STATUS = PwdMgrSettings.Data.SettingsCtrl.Instance.SESSION_STATUS;

namespace Security.Tests.PwdMgrSettings
{
    public class SettingsCtrlTests
    {
        /// <summary>
        /// Writes the user record, then points session.json at it; calling it again with another id
        /// replaces the session, which the change-user test relies on.
        /// </summary>
        private static void SignIn(StubFolder stub, string userid, string name)
        {
            // The employee id is derived as "e-" plus the user id, so "u1" gives the "e-u1"
            // asserted later.
            stub.Write("users/" + userid + ".json", new JObject { ["smarton_user_id"] = name, ["employee_id"] = "e-" + userid, ["last_updated"] = 100 });
            stub.Write("session.json", new JObject { ["userid"] = userid });
        }

        [Fact]
        public void StatusCheck_SignedInThenSignedOutAfterTheRetries()
        {
            using var stub = new StubFolder();
            SignIn(stub, "u1", "alice");
            var settings = new SettingsCtrl.Instance();

            Assert.Equal(SESSION_STATUS.LOGGED_IN, settings.CheckOneGateStatus());
            Assert.True(settings.IsLoggedIn);
            Assert.Equal("alice", settings.OneGateUserName);
            Assert.Equal("e-u1", settings.EmployeeId);

            // With session.json gone, the first three checks return RETRY_CHECK while IsLoggedIn
            // stays true; only the fourth reports LOGGED_OUT and empties the user name.
            File.Delete(Path.Combine(stub.Dir, "session.json"));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(SESSION_STATUS.RETRY_CHECK, settings.CheckOneGateStatus());
                Assert.True(settings.IsLoggedIn);
            }
            Assert.Equal(SESSION_STATUS.LOGGED_OUT, settings.CheckOneGateStatus());
            Assert.False(settings.IsLoggedIn);
            Assert.Equal(string.Empty, settings.OneGateUserName);
        }

        [Fact]
        public void StatusCheck_AnotherUserSignedIn_IsAChangeThenTheNewUser()
        {
            using var stub = new StubFolder();
            SignIn(stub, "u1", "alice");
            var settings = new SettingsCtrl.Instance();
            settings.CheckOneGateStatus();

            SignIn(stub, "u2", "bob");
            // A user id different from the one last seen is reported once as CHANGE_USER with
            // IsLoggedIn false, and the next check accepts the new user as LOGGED_IN.
            Assert.Equal(SESSION_STATUS.CHANGE_USER, settings.CheckOneGateStatus());
            Assert.False(settings.IsLoggedIn);

            Assert.Equal(SESSION_STATUS.LOGGED_IN, settings.CheckOneGateStatus());
            Assert.Equal("bob", settings.OneGateUserName);
        }

        [Fact]
        public void StatusCheck_InvalidSessionEndsWithReAuthentication()
        {
            using var stub = new StubFolder();
            SignIn(stub, "u1", "alice");
            var user = stub.Read("users/u1.json");
            // Setting is_invalid_session in the user record makes the check return INVALID_SESSION
            // until ForceAuth succeeds, after which it is LOGGED_IN again.
            user["is_invalid_session"] = true;
            stub.Write("users/u1.json", user);
            var settings = new SettingsCtrl.Instance();

            Assert.Equal(SESSION_STATUS.INVALID_SESSION, settings.CheckOneGateStatus());
            Assert.True(OneGateCtrlWrap.ForceAuth(1000, true));
            Assert.Equal(SESSION_STATUS.LOGGED_IN, settings.CheckOneGateStatus());
        }
    }
}
