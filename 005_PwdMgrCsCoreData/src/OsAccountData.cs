using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Security.Principal;

namespace PwdMgrCsCore.Data
{
    public class OsAccountData
    {
        // Account Type
        public enum ACCOUNT_TYPE
        {
            WIN,  // Windows
            MAC,  // MacOS (reserved)
        }

        // Account Item Edit Status
        public enum EDIT_PARAM_STATUS
        {
            Default,
            NeedToChangePwd,
            IsDisabled,
            IsEmpty,
        }

        // JSON length(IM#20988)
        public static int VALUE_MAX_LENGTH = 256;   // 255 byte + NULL-Terminator
        /// <summary>
        /// The Is...Valid methods check both limits against string.Length, so they count UTF-16
        /// characters, and a value of exactly 256 characters is accepted.
        /// </summary>
        public static int DESCRIPTION_MAX_LENGTH = 256;   // 255 byte + NULL-Terminator
        public static int MAX_REG_COUNT = 100;  // USER(10) + MACHINE(90)

        // Account Information
        public class AccountInfo
        {
            // ID
            public int id { get; set; }
            /// <summary>
            /// Stays null until CreateNewUUID runs or JSON supplies a value; FromJsonObj reads a
            /// missing uuid as null.
            /// </summary>
            public string uuid { get; set; }

            // Account Type
            public ACCOUNT_TYPE type { get; set; }  // (Constant value) Type = win

            // Account Name
            public string username { get; set; }

            // password
            public SsoParamValue password { get; set; }

            // Description
            public string description { get; set; }

            // Password Change
            public bool reset_password { get; set; }
            /// <summary>
            /// When this is set together with reset_password, GetParamStatus reports the entry as
            /// IsDisabled rather than NeedToChangePwd.
            /// </summary>
            public bool pwd_read_only { get; set; }

            // Enable/Disable
            public bool enabled { get; set; }

            // Last update time
            public long last_update { get; set; }

            public AccountInfo()
            {
                Clear();
            }

            // Clone
            public AccountInfo Clone()
            {
                AccountInfo res = (AccountInfo)MemberwiseClone();
                // MemberwiseClone leaves password shared between the two objects, so it is then
                // replaced with password.Clone().
                res.password = this.password.Clone();

                return res;
            }

            // Clear
            public void Clear()
            {
                id = 0;
                uuid = null;
                type = ACCOUNT_TYPE.WIN;    // Constant value
                username = String.Empty;
                password = new SsoParamValue(true);
                description = String.Empty;
                reset_password = false;
                pwd_read_only = false;
                // A freshly constructed entry is disabled, while FromJsonObj treats a missing
                // enabled key as true, so the two defaults differ.
                enabled = false;
                last_update = 0;
            }

            public void CreateNewUUID()
            {
                uuid = Guid.NewGuid().ToString();
            }

            // From JSON data
            public bool FromJsonObj(JObject elm)
            {
                // Fields are overwritten one by one without calling Clear. The type field is never
                // read from JSON, so it keeps its current value.
                if (elm == null || elm.Type != JTokenType.Object)
                {
                    return false;
                }
                try
                {
                    id = JsonDataCtrl.GetInt32(elm, "id", 0);
                    uuid = JsonDataCtrl.GetString(elm, "uuid", null);
                    username = JsonDataCtrl.GetString(elm, "username", string.Empty);
                    password.CopyAsData(JsonDataCtrl.GetString(elm, "password", string.Empty), true);
                    description = JsonDataCtrl.GetString(elm, "description", string.Empty);
                    reset_password = JsonDataCtrl.GetBool(elm, "reset_password", false);
                    pwd_read_only = JsonDataCtrl.GetBool(elm, "pwd_read_only", false);
                    enabled = JsonDataCtrl.GetBool(elm, "enabled", true);
                    last_update = JsonDataCtrl.GetInt64(elm, "last_update", 0);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            // To JSON data
            public JObject ToJsonObj()
            {
                JObject sso = new JObject();
                sso["id"] = id;
                sso["uuid"] = uuid;
                sso["username"] = username;
                // The password is written as whatever GetData returns; ToDebugString leaves both
                // it and description out.
                sso["password"] = password.GetData();
                sso["description"] = description;
                sso["reset_password"] = reset_password;
                sso["pwd_read_only"] = pwd_read_only;
                sso["enabled"] = enabled;
                sso["last_update"] = last_update;
                return sso;
            }

            // IsEmpty
            public bool IsEmpty()
            {
                // Only the username decides emptiness, so an entry with a password but no username
                // still counts as empty.
                if (string.IsNullOrEmpty(username))
                {
                    return true;
                }

                return false;
            }

            // Parameter setting check
            public EDIT_PARAM_STATUS GetParamStatus(bool isPersonalSettings)
            {
                if (IsEmpty())
                {
                    // Empty item
                    return EDIT_PARAM_STATUS.IsEmpty;
                }

                // Checks run in order and the first hit wins. For example, an entry with enabled
                // false and reset_password true yields NeedToChangePwd outside personal settings,
                // but IsDisabled inside them.
                if (isPersonalSettings)
                {
                    if (!enabled)
                    {
                        // disable item (non-display for end user)
                        return EDIT_PARAM_STATUS.IsDisabled;
                    }
                }

                if (string.IsNullOrEmpty(username) && password.IsEmpty())
                {
                    return EDIT_PARAM_STATUS.IsDisabled;
                }

                if (reset_password && pwd_read_only)
                {
                    return EDIT_PARAM_STATUS.IsDisabled;
                }

                // An empty password also counts as needing a change, even when reset_password is
                // false.
                if (reset_password || password.IsEmpty())
                {
                    return EDIT_PARAM_STATUS.NeedToChangePwd;
                }
                return EDIT_PARAM_STATUS.Default;
            }

            public struct WinUserNameParams
            {
                public string domain { get; set; }
                public string username { get; set; }
                public string upn { get; set; }
            }

            public WinUserNameParams SplitWinUserName()
            {
                return SplitWinUserName(username);
            }
            public static WinUserNameParams SplitWinUserName(string username)
            {
                WinUserNameParams info = new WinUserNameParams();
                info.domain = string.Empty;
                info.username = string.Empty;
                info.upn = string.Empty;

                if (string.IsNullOrEmpty(username))
                {
                    return info;
                }
                if (username.Contains(@"\"))
                {
                    // Splitting into at most two parts keeps any later backslashes inside the user
                    // part.
                    string[] user = username.Split(@"\", 2); // xxxxx\xxxxx
                    if (user[0].Equals(@"."))
                    {
                        info.domain = Environment.MachineName;
                    }
                    else
                    {
                        info.domain = user[0];
                    }
                    if (user[1].Contains("@"))
                    {
                        info.upn = user[1];
                        string[] splitUpn = user[1].Split("@", 2); // xxxxx@xxxxx
                        info.username = splitUpn[0];
                    }
                    else
                    {
                        info.username = user[1];
                    }
                }
                else if (username.Contains("@"))
                {
                    string[] user = username.Split("@", 2); // xxxxx@xxxxx
                    // For a bare UPN, the text after the first @ becomes the domain.
                    info.domain = user[1];
                    info.username = user[0];
                    info.upn = username;
                }
                else
                {
                    info.username = username;
                }

                return info;
            }

            /// <summary>
            /// Builds a one-line JSON string of id, uuid, username and the three flags; the
            /// password and description are not included.
            /// </summary>
            public string ToDebugString()
            {
                JObject infoJson = new JObject();
                infoJson["id"] = id;
                infoJson["uuid"] = uuid;
                infoJson["username"] = username;
                infoJson["reset_password"] = reset_password;
                infoJson["pwd_read_only"] = pwd_read_only;
                infoJson["enabled"] = enabled;
                return JsonConvert.SerializeObject(infoJson, Formatting.None);
            }
        }

        // Account List
        public List<AccountInfo> accounts { get; set; }

        public OsAccountData()
        {
            accounts = new List<AccountInfo>();
        }

        public OsAccountData Clone()
        {
            // The list is rebuilt from per-entry clones, so edits to the copy's list or entries do
            // not reach the original's.
            OsAccountData res = (OsAccountData)MemberwiseClone();

            res.accounts = new List<AccountInfo>();
            foreach (var info in accounts)
            {
                res.accounts.Add(info.Clone());
            }
            return res;
        }

        // Clear
        public void Clear()
        {
            accounts.Clear();
        }

        // IsEmpty
        public bool IsEmpty()
        {
            return (accounts.Count == 0);
        }

        // From JSON data
        public bool FromJsonObj(JObject elm)
        {
            // An invalid argument returns false before the list is cleared, so existing entries
            // survive. Once past this check, the old list is discarded.
            if (elm == null || elm.Type != JTokenType.Object)
            {
                return false;
            }
            try
            {
                accounts.Clear();

                // Import Windows info
                JToken items = elm["win"];
                if (items != null && items.Type == JTokenType.Array)
                {
                    // An array element that is not a JSON object makes the cast throw, so the
                    // catch returns false and keeps the entries read so far. Entries whose own
                    // FromJsonObj fails are skipped.
                    foreach (JObject item in items)
                    {
                        var info = new AccountInfo();
                        if (info.FromJsonObj(item))
                        {
                            info.type = ACCOUNT_TYPE.WIN;
                            accounts.Add(info);
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // To JSON data
        public JObject ToJsonObj()
        {
            JObject os_sso = new JObject();

            // Export Windows info
            JArray items = new JArray();
            foreach (var info in accounts)
            {
                // Only WIN entries are exported. The array is written even when there are none, so
                // an empty list saves as an empty win array.
                if (info.type == ACCOUNT_TYPE.WIN)
                {
                    items.Add(info.ToJsonObj());
                }
            }
            os_sso["win"] = items;

            return os_sso;
        }



        // Os account data ==============================================================
        // Convert local username
        public static string ConvertLocalUsername(string username)
        {
            // Only a leading .\ is rewritten: .\alice becomes MACHINE\alice on a machine named
            // MACHINE. Names without that prefix, and .\ on its own, come back unchanged.
            if (!username.StartsWith(".\\"))
            {
                return username;
            }

            try
            {
                string leftChars = username.Remove(0, 2);
                if (string.IsNullOrEmpty(leftChars))
                {
                    return username;
                }
                return Environment.MachineName + "\\" + leftChars;
            }
            catch
            {
                return username;
            }
        }

        // Matching account check
        public static bool IsMatchAccount(string username, AccountInfo info, bool findEnableItem)
        {
            if (string.IsNullOrEmpty(username) || info == null)
            {
                return false;
            }
            // With findEnableItem set, disabled entries never match.
            if (findEnableItem && !info.enabled)
            {
                return false;
            }
            if (string.IsNullOrEmpty(info.username))
            {
                return false;
            }
            // The comparison ignores case and expands only the stored name, so username should
            // already be in MACHINE\name form. A username of .\alice will not match a stored
            // .\alice.
            string tmp = ConvertLocalUsername(info.username);
            return (string.Compare(username, tmp, true) == 0);
        }

        public AccountInfo FindMatchAccountWithExcludeName(string username, string excludeName)
        {
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }
            // Both sides are expanded here, unlike IsMatchAccount. The first match is returned
            // unless its raw or expanded name equals excludeName, in which case the search
            // continues. For example, a stored .\alice with username MACHINE\alice and excludeName
            // .\alice is skipped.
            string tmpUsername = ConvertLocalUsername(username);
            foreach (var info in accounts)
            {
                string tmpAccountUsername = ConvertLocalUsername(info.username);
                if (string.Compare(tmpUsername, tmpAccountUsername, true) == 0)
                {
                    if (string.IsNullOrEmpty(excludeName))
                    {
                        return info;
                    }
                    else if ((string.Compare(tmpAccountUsername, excludeName, true) != 0) &&
                             (string.Compare(info.username, excludeName, true) != 0))
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        public static bool IsFuzzyMutchAccount(AccountInfo.WinUserNameParams username, AccountInfo info)
        {
            AccountInfo.WinUserNameParams parmInfo = info.SplitWinUserName();
            // UPNs are compared only when both sides have one; otherwise the bare user names are
            // compared, ignoring case.
            if (string.IsNullOrEmpty(username.upn) || string.IsNullOrEmpty(parmInfo.upn))
            {
                if (string.Compare(username.username, parmInfo.username, true) != 0)
                {
                    return false;
                }
            }
            else
            {
                if (string.Compare(username.upn, parmInfo.upn, true) != 0)
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(parmInfo.domain))
            {
                return true;
            }
            else
            {
                return (string.Compare(username.domain, parmInfo.domain, true) == 0);
            }
        }

        // Load data from sso json object
        public static void SsoJsonObjToOsSsoData(JToken ssoObj, OsAccountData data)
        {
            try
            {
                // Load os account properties
                JToken os_sso = ssoObj["os_sso"];
                // A missing or non-object os_sso leaves data untouched rather than cleared.
                // Exceptions, such as one caused by a null ssoObj, are swallowed, and the result
                // of FromJsonObj is ignored.
                if (os_sso == null || os_sso.Type != JTokenType.Object)
                {
                    return;
                }
                data.FromJsonObj((JObject)os_sso);
            }
            catch { }
        }

        // Save data to sso json object
        public static bool OsSsoDataListToSsoJsonObj(OsAccountData data, JObject sso)
        {
            try
            {
                // Save os account items
                sso["os_sso"] = data.ToJsonObj();
                return true;
            }
            catch { }
            return false;
        }

        // Load data from sso json object
        public static void SsoJsonObjToPersonalOsSsoData(JToken ssoObj, OsAccountData data)
        {
            try
            {
                // Load personal os account properties
                JToken os_sso_personal = ssoObj["os_sso_personal"];
                // Follows the same rules as SsoJsonObjToOsSsoData but reads the os_sso_personal
                // property instead.
                if (os_sso_personal == null || os_sso_personal.Type != JTokenType.Object)
                {
                    return;
                }
                data.FromJsonObj((JObject)os_sso_personal);
            }
            catch { }
        }

        // Save data to sso json object
        public static bool PersonalOsSsoDataListToSsoJsonObj(OsAccountData data, JObject sso)
        {
            try
            {
                // Save personal os account items
                sso["os_sso_personal"] = data.ToJsonObj();
                return true;
            }
            catch { }
            return false;
        }

        public static bool IsUserNameValid(string value)
        {
            // Accepts 1 to VALUE_MAX_LENGTH characters: null or empty fails, 256 characters passes
            // and 257 fails.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            if (value.Length < 1)
            {
                return false;
            }
            if (value.Length > VALUE_MAX_LENGTH)
            {
                return false;
            }
            return true;
        }

        public static bool IsPasswordValid(string value)
        {
            // Uses the same range as IsUserNameValid.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            if (value.Length < 1)
            {
                return false;
            }
            if (value.Length > VALUE_MAX_LENGTH)
            {
                return false;
            }
            return true;
        }

        public static bool IsDescriptionValid(string value)
        {
            // A description is optional, so null or empty is valid and only the upper limit
            // applies.
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            if (value.Length > DESCRIPTION_MAX_LENGTH)
            {
                return false;
            }
            return true;
        }
    }
}
