// Stand-in for the product's native core and its OneGate sign-in service (not in this repository).
// It keeps its state in JSON files in the folder named by ONEGATE_STUB_DIR (default: the user's
// local application data, "OneGateStub"), and answers only from what that folder holds:
//   core.json          machine settings: tenant, desktop_sso_installed, qr_login, user_temp_password,
//                      deactivation_code, dont_display_last_user_name, authenticator_not_registered_for_all_users,
//                      last_login_users {win user id: OneGate user id}, ctrl_codes [{code, type "user"|"comp",
//                      onegate_userid | compname, expiration}], temp_passwords {user id: expiration},
//                      deactivation_code_expiration (expirations in Unix seconds)
//   users/<id>.json    a OneGate user's data, as the service keeps it (licence flags only where written),
//                      with "password" and "authenticators", and "is_invalid_session" while the service
//                      holds the session invalid (until the user signs in again: ForceAuth)
//   session.json       the signed-in user {userid, is_offline_login, is_desktop_sso}; absent when signed out
//   cache/<id>.json    the offline cache of a user's last desktop sign-in
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneGateCtrl
{
    internal static class StubState
    {
        public static string Dir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("ONEGATE_STUB_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneGateStub");
                }
                return dir;
            }
        }

        public static JObject Read(string name)
        {
            var path = Path.Combine(Dir, name);
            if (!File.Exists(path))
            {
                return null;
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        public static void Write(string name, JObject obj)
        {
            var path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, obj.ToString(Formatting.Indented));
        }

        public static void Delete(string name)
        {
            File.Delete(Path.Combine(Dir, name));
        }

        public static string UserFile(string userid)
        {
            if (string.IsNullOrEmpty(userid) || userid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid user id.");
            }
            return Path.Combine("users", userid + ".json");
        }

        public static JObject Core()
        {
            return Read("core.json") ?? new JObject();
        }

        public static JObject User(string userid)
        {
            return Read(UserFile(userid));
        }

        public static JObject Session()
        {
            return Read("session.json");
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static bool Flag(JObject obj, string name)
        {
            return obj != null && obj[name] != null && obj[name].Type == JTokenType.Boolean && (bool)obj[name];
        }

        /// <summary>
        /// The user's data without the secrets the service never hands out.
        /// </summary>
        public static JObject Public(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            copy.Remove("authenticators");
            return copy;
        }

        public static string ToJson(JToken obj)
        {
            return obj.ToString(Formatting.None);
        }
    }
}
