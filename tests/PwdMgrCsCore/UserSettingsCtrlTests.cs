/*
 * Saves user data with SaveUserData, loads it back with LoadUserData, and checks how the licence
 * and permission blocks in the stored JSON gate the two SSO account lists, and which error flags a
 * failed save sets. Each test writes user and session JSON through a StubFolder, and every call
 * names the user with the shared Key.
 */
using System;
using Newtonsoft.Json.Linq;
using PwdMgrCsCore.Data;
using Xunit;
using static PwdMgrCsCore.Data.UserSettingsCtrl;

namespace Security.Tests.PwdMgrCsCore
{
    public class UserSettingsCtrlTests
    {
        /// <summary>
        /// Shared by all tests and carries only the user id.
        /// </summary>
        private static KeyObj Key = new KeyObj { onegate_user = "alice" };

        /// <summary>
        /// One enabled account under id 1, the same id as the stored managed entry in the save
        /// test.
        /// </summary>
        private static OsAccountData Accounts(string username)
        {
            var data = new OsAccountData();
            data.accounts.Add(new OsAccountData.AccountInfo { id = 1, username = username, enabled = true });
            return data;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SaveThenLoad_GatesListsByTheLicence(bool licensed)
        {
            using var stub = new StubFolder();
            // The managed entry is the administrator's; the save changes it, matched by id.
            var user = new JObject { ["smarton_user_id"] = "alice", ["password"] = "pw", ["os_sso"] = new JObject { ["win"] = new JArray(new JObject { ["id"] = 1 }) } };
            // Without this block the save still succeeds, yet the load reports desktop SSO off and
            // both account lists empty.
            if (licensed)
            {
                user["onegate_license"] = new JObject { ["sso"] = true, ["pc_login"] = true };
            }
            stub.Write("users/alice.json", user);
            // A session for the same user must exist for the save; SaveReportsWhyItFailed shows
            // that without one the save fails as an invalid session.
            stub.Write("session.json", new JObject { ["userid"] = "alice" });

            var save = new UserDataObj();
            save.user_info.username = "alice";
            save.os_sso_data = Accounts(@"CORP\alice");
            save.os_sso_personal_data = Accounts("alice@corp.example");
            // Both category flags are combined so the managed and personal lists are saved in one
            // call.
            Assert.True(SaveUserData(Key, save, DATA_CATEGORY.ONEGATE_OS_SSO | DATA_CATEGORY.PERSONAL_OS_SSO).Result);

            var req = new RequestObj();
            req.category.AddRange(new[] { "os_sso", "os_sso_personal" });
            LoadUserData(Key, req, out UserDataObj loaded);

            Assert.Equal("alice", loaded.user_info.username);
            Assert.Equal(licensed, loaded.user_info.enable_desktop_sso);
            // The load sets last_updated to a non-zero time.
            Assert.NotEqual(new DateTime(0), loaded.last_updated);
            Assert.Equal(licensed ? new[] { @"CORP\alice" } : new string[0], loaded.os_sso_data.accounts.ConvertAll(a => a.username));
            Assert.Equal(licensed ? new[] { "alice@corp.example" } : new string[0], loaded.os_sso_personal_data.accounts.ConvertAll(a => a.username));
        }

        [Fact]
        public void PersonalListsFollowThePermission()
        {
            var loaded = new UserDataObj();
            // disable_personal_sso empties the personal list even under the pc_login licence,
            // while the managed list keeps its one account.
            loaded.FromJsonString("{\"onegate_license\":{\"pc_login\":true},\"permission\":{\"disable_personal_sso\":true}," +
                "\"os_sso\":{\"win\":[{\"username\":\"a\"}]},\"os_sso_personal\":{\"win\":[{\"username\":\"b\"}]}}");
            Assert.Single(loaded.os_sso_data.accounts);
            Assert.Empty(loaded.os_sso_personal_data.accounts);
        }

        [Fact]
        public void LastUpdatedSurvivesARoundTrip()
        {
            var data = new UserDataObj { last_updated = new DateTime(2026, 5, 1, 12, 30, 0, DateTimeKind.Local) };
            var copy = new UserDataObj();
            // The data is serialized with category NONE and false as the second argument, and
            // last_updated, a local time, must compare equal after the round trip.
            Assert.True(copy.FromJsonObj(data.ToJsonObj(DATA_CATEGORY.NONE, false)));
            Assert.Equal(data.last_updated, copy.last_updated);
        }

        [Fact]
        public void LoadOfAnUnknownUserThrows()
        {
            using var stub = new StubFolder();
            // With no user file the load throws, and the message starts with the fixed text
            // checked below.
            var ex = Assert.Throws<Exception>(() => LoadUserData(Key, new RequestObj(), out _));
            Assert.StartsWith("Failed to load user information.", ex.Message);
        }

        /// <summary>
        /// Rows: with no session the save fails as an invalid session; with an offline session it
        /// fails as an offline login; both return false with a non-empty message.
        /// </summary>
        [Theory]
        [InlineData(false, true, false)]
        [InlineData(true, false, true)]
        public void SaveReportsWhyItFailed(bool signedIn, bool invalidSession, bool offline)
        {
            using var stub = new StubFolder();
            stub.Write("users/alice.json", new JObject());
            if (signedIn)
            {
                stub.Write("session.json", new JObject { ["userid"] = "alice", ["is_offline_login"] = true });
            }
            var res = SaveUserData(Key, new UserDataObj(), DATA_CATEGORY.PERSONAL_OS_SSO);
            Assert.False(res.Result);
            Assert.Equal(invalidSession, res.ErrIsInvalidSession);
            Assert.Equal(offline, res.ErrIsOfflineLogin);
            Assert.NotEmpty(res.ErrMsg);
        }
    }
}
