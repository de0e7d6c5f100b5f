// Stand-in for the desktop sign-on part of the product's native core: see StubState.cs.
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using OneGateCtrl;

namespace DesktopSsoLib
{
    public static class DesktopSsoCtrl
    {
        public static bool IsDesktopSsoInstalled() { return StubState.Flag(StubState.Core(), "desktop_sso_installed"); }
        public static bool AuthenticatorIsNotRegisteredForAllUsers() { return StubState.Flag(StubState.Core(), "authenticator_not_registered_for_all_users"); }
        public static bool DontDisplayLastUserName() { return StubState.Flag(StubState.Core(), "dont_display_last_user_name"); }
        public static bool IsEnableQRLoginSetting() { return StubState.Flag(StubState.Core(), "qr_login"); }
        public static bool IsEnableUserTempPasswordSetting() { return StubState.Flag(StubState.Core(), "user_temp_password"); }
        public static bool IsEnableDeactivationCodeSetting() { return StubState.Flag(StubState.Core(), "deactivation_code"); }

        public static bool GetLastLoginUser(string winUserId, StringBuilder sb)
        {
            var users = StubState.Core()["last_login_users"] as JObject;
            var userid = (string)users?[winUserId ?? string.Empty];
            if (userid == null)
            {
                return false;
            }
            sb.Clear().Append(StubState.ToJson(new JObject { ["last_onegate_userid"] = userid }));
            return true;
        }

        public static bool IsActiveTempPassword(string userid)
        {
            var temp = StubState.Core()["temp_passwords"] as JObject;
            var expiration = (long?)temp?[userid ?? string.Empty];
            return expiration != null && expiration > StubState.Now();
        }

        public static bool GetAuthenticatorInfo(string userid, StringBuilder sb)
        {
            try
            {
                var user = StubState.User(userid);
                if (user == null || !(user["authenticators"] is JArray authenticators))
                {
                    return false;
                }
                sb.Clear().Append(StubState.ToJson(new JObject
                {
                    ["userid"] = userid,
                    ["employee_id"] = user["employee_id"] ?? string.Empty,
                    ["authenticators"] = authenticators,
                }));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidCtrlCode(string req, StringBuilder sb)
        {
            try
            {
                var reqObj = JObject.Parse(req);
                var res = new JObject { ["isvalid"] = false, ["err_type"] = "invalid" };
                foreach (JObject code in (StubState.Core()["ctrl_codes"] as JArray) ?? new JArray())
                {
                    if ((string)code["code"] != (string)reqObj["ctrl_code"])
                    {
                        continue;
                    }
                    var type = (string)code["type"];
                    bool forTarget = type == "user"
                        ? string.Equals((string)code["onegate_userid"], (string)reqObj["onegate_userid"], StringComparison.OrdinalIgnoreCase)
                        : type == "comp" && string.Equals((string)code["compname"], (string)reqObj["compname"], StringComparison.OrdinalIgnoreCase);
                    if (!forTarget)
                    {
                        continue;
                    }
                    var expiration = (long?)code["expiration"] ?? 0;
                    if (expiration <= StubState.Now())
                    {
                        res["err_type"] = "expired";
                        continue;
                    }
                    res = new JObject { ["isvalid"] = true, ["ctrl_code_type"] = type, ["expiration"] = expiration };
                    break;
                }
                sb.Clear().Append(StubState.ToJson(res));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string CacheFile(string userInfo)
        {
            var userid = (string)JObject.Parse(userInfo)["userid"];
            StubState.UserFile(userid);
            return System.IO.Path.Combine("cache", userid + ".json");
        }

        public static bool GetDesktopSsoOfflineCache(string userInfo, StringBuilder sb)
        {
            try
            {
                var cache = StubState.Read(CacheFile(userInfo));
                if (cache == null)
                {
                    return false;
                }
                sb.Clear().Append(StubState.ToJson(cache));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool ClearOfflineCache(string userInfo)
        {
            try
            {
                StubState.Delete(CacheFile(userInfo));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Signs the user in with the service's stored account and keeps the answer as the
        /// user's offline cache, as the core does after an online sign-in.
        /// </summary>
        public static bool DesktopSsoAuthentication(string req, StringBuilder sb)
        {
            try
            {
                var reqObj = JObject.Parse(req);
                var userid = (string)reqObj["userid"];
                var user = string.IsNullOrEmpty(userid) ? null : StubState.User(userid);
                JObject res;
                if (user == null)
                {
                    res = new JObject { ["result"] = new JObject { ["succeeded"] = false, ["message"] = "Unknown user: " + userid, ["is_canceled"] = false, ["change_win_login"] = false } };
                }
                else
                {
                    var info = StubState.Public(user);
                    info["is_desktop_sso"] = true;
                    res = new JObject
                    {
                        ["result"] = new JObject { ["succeeded"] = true, ["message"] = string.Empty, ["is_canceled"] = false, ["change_win_login"] = false },
                        ["user_info"] = info,
                    };
                    StubState.Write(CacheFile(req), res);
                    StubState.Write("session.json", new JObject { ["userid"] = userid, ["is_offline_login"] = false, ["is_desktop_sso"] = true });
                }
                sb.Clear().Append(StubState.ToJson(res));
                return (bool)res["result"]["succeeded"];
            }
            catch (Exception ex)
            {
                sb.Clear().Append(StubState.ToJson(new JObject { ["result"] = new JObject { ["succeeded"] = false, ["message"] = ex.Message } }));
                return false;
            }
        }

        public static bool SetTempPassword(string req)
        {
            try
            {
                var reqObj = JObject.Parse(req);
                var core = StubState.Core();
                var temp = core["temp_passwords"] as JObject ?? new JObject();
                temp[(string)reqObj["onegate_userid"]] = reqObj["expiration"];
                core["temp_passwords"] = temp;
                StubState.Write("core.json", core);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool SetDeactivationCode(string req)
        {
            try
            {
                var core = StubState.Core();
                core["deactivation_code_expiration"] = JObject.Parse(req)["expiration"];
                StubState.Write("core.json", core);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool GetDefaultLoginDomain(StringBuilder sb)
        {
            sb.Clear().Append(Environment.UserDomainName);
            return true;
        }
    }
}
