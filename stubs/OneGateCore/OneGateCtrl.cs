// Stand-in for the OneGate sign-in service of the product's native core: see StubState.cs.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Linq;

namespace OneGateCtrl
{
    public static class OneGateCtrl
    {
        private static bool IsCategory(string name)
        {
            return name.EndsWith("_sso") || name.EndsWith("_sso_personal");
        }

        public static bool Logout()
        {
            try
            {
                StubState.Delete("session.json");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Signing in again ends an invalid session.
        /// </summary>
        public static bool ForceAuth(uint timeout, bool req_online)
        {
            var session = StubState.Session();
            var user = session == null ? null : StubState.User((string)session["userid"]);
            if (user == null || (req_online && StubState.Flag(session, "is_offline_login")))
            {
                return false;
            }
            if (user.Remove("is_invalid_session"))
            {
                StubState.Write(StubState.UserFile((string)session["userid"]), user);
            }
            return true;
        }

        /// <summary>
        /// Each carried managed entry replaces the stored one with its id; the others stay.
        /// </summary>
        private static void Merge(JArray stored, JArray carried)
        {
            foreach (var entry in carried ?? new JArray())
            {
                stored?.FirstOrDefault(o => JToken.DeepEquals(o["id"], entry["id"]))?.Replace(entry);
            }
        }

        public static bool CreateWebAPIUserAgent(StringBuilder sb)
        {
            var asm = typeof(OneGateCtrl).Assembly.GetName();
            sb.Clear().Append($"PwdMgr/{asm.Version} ({RuntimeInformation.OSDescription}; {RuntimeInformation.OSArchitecture}; {Environment.MachineName})");
            return true;
        }

        public static bool GetAuthenticatedUserInfo(StringBuilder sb)
        {
            try
            {
                var session = StubState.Session();
                if (session == null)
                {
                    return false;
                }
                var user = StubState.User((string)session["userid"]);
                if (user == null)
                {
                    return false;
                }
                var info = new JObject();
                foreach (var prop in StubState.Public(user).Properties())
                {
                    if (prop.Value.Type != JTokenType.Array && !IsCategory(prop.Name))
                    {
                        info[prop.Name] = prop.Value;
                    }
                }
                info["is_offline_login"] = StubState.Flag(session, "is_offline_login");
                info["is_desktop_sso"] = StubState.Flag(session, "is_desktop_sso");
                sb.Clear().Append(StubState.ToJson(info));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool GetTenantHost(StringBuilder sb)
        {
            var tenant = (string)StubState.Core()["tenant"];
            if (string.IsNullOrEmpty(tenant))
            {
                return false;
            }
            sb.Clear().Append(tenant);
            return true;
        }

        public static bool ChangeOneGatePassword(string param, StringBuilder msg, StringBuilder reason)
        {
            try
            {
                var session = StubState.Session();
                if (session == null)
                {
                    reason.Clear().Append(StubState.ToJson(new JObject { ["reason_msg"] = "Not signed in.", ["is_invalid_session"] = true }));
                    return false;
                }
                var userid = (string)session["userid"];
                var user = StubState.User(userid);
                var req = JObject.Parse(param);
                if (user == null || (string)user["password"] != (string)req["oldPassword"])
                {
                    msg.Clear().Append("Failed to change the password.");
                    reason.Clear().Append(StubState.ToJson(new JObject { ["reason_msg"] = "The current password is wrong.", ["is_invalid_session"] = false }));
                    return false;
                }
                if (string.IsNullOrEmpty((string)req["newPassword"]))
                {
                    msg.Clear().Append("Failed to change the password.");
                    reason.Clear().Append(StubState.ToJson(new JObject { ["reason_msg"] = "The new password is empty.", ["is_invalid_session"] = false }));
                    return false;
                }
                user["password"] = (string)req["newPassword"];
                StubState.Write(StubState.UserFile(userid), user);
                return true;
            }
            catch (Exception ex)
            {
                msg.Clear().Append(ex.Message);
                reason.Clear().Append(StubState.ToJson(new JObject { ["reason_msg"] = ex.Message, ["is_invalid_session"] = false }));
                return false;
            }
        }

        public static bool LoadOneGateUserData(string key, string req, StringBuilder res, StringBuilder rsp)
        {
            try
            {
                var userid = (string)JObject.Parse(key)["onegate_user"];
                var user = StubState.User(userid);
                if (user == null)
                {
                    rsp.Clear().Append(StubState.ToJson(new JObject { ["succeeded"] = false, ["message"] = "Unknown user: " + userid }));
                    return false;
                }
                var categories = ((JArray)JObject.Parse(req)["category"] ?? new JArray()).Select(c => (string)c).ToList();
                var data = StubState.Public(user);
                foreach (var prop in data.Properties().ToList())
                {
                    if (IsCategory(prop.Name) && !categories.Contains(prop.Name))
                    {
                        prop.Remove();
                    }
                }
                var session = StubState.Session();
                data["is_offline_login"] = StubState.Flag(session, "is_offline_login");
                data["is_desktop_sso"] = StubState.Flag(session, "is_desktop_sso");
                res.Clear().Append(StubState.ToJson(data));
                rsp.Clear().Append(StubState.ToJson(new JObject { ["succeeded"] = true, ["message"] = string.Empty, ["crypto_errors"] = new JArray() }));
                return true;
            }
            catch (Exception ex)
            {
                rsp.Clear().Append(StubState.ToJson(new JObject { ["succeeded"] = false, ["message"] = ex.Message }));
                return false;
            }
        }

        public static bool UpdateOneGateUserData(string key, string req, StringBuilder msg, StringBuilder rsp)
        {
            try
            {
                var userid = (string)JObject.Parse(key)["onegate_user"];
                var session = StubState.Session();
                var user = StubState.User(userid);
                if (session == null || (string)session["userid"] != userid || user == null)
                {
                    msg.Clear().Append("The session is not valid.");
                    rsp.Clear().Append(StubState.ToJson(new JObject { ["is_invalid_session"] = true, ["message"] = "The session is not valid.", ["reason_msg"] = userid }));
                    return false;
                }
                if (StubState.Flag(session, "is_offline_login"))
                {
                    msg.Clear().Append("Signed in offline.");
                    rsp.Clear().Append(StubState.ToJson(new JObject { ["is_offline_login"] = true, ["message"] = "Data cannot be saved while signed in offline." }));
                    return false;
                }
                // Only the sign-on lists are the user's to change; licence, permission and secrets stay.
                // The managed lists change only in the entries the save carries (005 leaves some out
                // when it loads them); the personal lists are replaced.
                foreach (var prop in JObject.Parse(req).Properties())
                {
                    if (prop.Name == "os_sso")
                    {
                        Merge(user[prop.Name]?["win"] as JArray, prop.Value["win"] as JArray);
                    }
                    else if (prop.Name == "web_sso" || prop.Name == "app_sso")
                    {
                        Merge(user[prop.Name] as JArray, prop.Value as JArray);
                    }
                    else if (IsCategory(prop.Name))
                    {
                        user[prop.Name] = prop.Value;
                    }
                }
                user["last_updated"] = StubState.Now();
                StubState.Write(StubState.UserFile(userid), user);
                return true;
            }
            catch (Exception ex)
            {
                msg.Clear().Append(ex.Message);
                rsp.Clear().Append(StubState.ToJson(new JObject { ["is_connection_failed"] = true, ["message"] = ex.Message }));
                return false;
            }
        }
    }
}
