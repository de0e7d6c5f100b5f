/*
 * Holds the parsed result of a desktop single sign-on response and rebuilds the JSON to send back
 * once an account is chosen. ParseResponse clears all state, reads the result block and, on
 * success, reads the user_info block into userDataObj while keeping the whole parsed object. The
 * caller then sets selectedAccount, and GetResponseJson writes that account into the kept object
 * and serializes it. Result carries the success, message and cancel flags, and DesktopAccount
 * wraps an account with display names, ordering, cloning and JSON output.
 */
using PwdMgrCsCore.Data;
using static PwdMgrCsCore.Data.OsAccountData;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PwdMgrAuthenticator.Properties;

namespace PwdMgrAuthenticator.Data
{
    public class DesktopSsoAuthResponse
    {
        /// <summary>
        /// Set only by a ParseResponse call that read user_info successfully; GetResponseJson
        /// returns an empty string while it is null.
        /// </summary>
        private JObject lastResponseObj;

        public UserSettingsCtrl.UserDataObj userDataObj { get; }
        public Result result { get; }
        public DesktopAccount selectedAccount { get; set; }

        public DesktopSsoAuthResponse()
        {
            userDataObj = new UserSettingsCtrl.UserDataObj();
            result = new Result();
            selectedAccount = null;

            lastResponseObj = null;
        }

        public void Clear()
        {
            userDataObj.Clear();
            result.Clear();
            selectedAccount = null;

            lastResponseObj = null;
        }

        public bool ParseResponse(string responseJson)
        {
            // Clearing first means that a false return, or a response with a failed result, leaves
            // no data from an earlier parse behind.
            Clear();

            if(string.IsNullOrEmpty(responseJson))
            {
                return false;
            }

            try
            {
                var responseObj = JObject.Parse(responseJson);

                if(responseObj == null)
                {
                    return false;
                }

                // A result value that is not a JSON object makes the cast throw; the catch below
                // turns that into false.
                var resultObj = (JObject)responseObj["result"];

                if(resultObj == null)
                {
                    return false;
                }

                result.succeeded = JsonDataCtrl.GetBool(resultObj, "succeeded");

                // A failed result is still a well-formed response, so it returns true; callers
                // must check result.succeeded, not just the return value.
                if(result.succeeded == false)
                {
                    result.message = JsonDataCtrl.GetString(resultObj, "message");
                    result.is_canceled = JsonDataCtrl.GetBool(resultObj, "is_canceled");
                    result.change_win_login = JsonDataCtrl.GetBool(resultObj, "change_win_login");

                    return true;
                }

                var userInfoObj = (JObject)responseObj["user_info"];

                // A successful result with no user_info returns true but leaves lastResponseObj
                // null, so GetResponseJson will return an empty string.
                if( userInfoObj == null )
                {
                    return true;
                }


                if(userDataObj.FromJsonObj(userInfoObj) == false)
                {
                    return false;
                }

                lastResponseObj = responseObj;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetResponseJson()
        {
            if (lastResponseObj == null)
            {
                return string.Empty;
            }

            if(selectedAccount == null)
            {
                return string.Empty;
            }

            try
            {
                // resObj is the kept response object itself, so the selected_desktop_account key
                // written below stays on it and a later call replaces it.
                var resObj = lastResponseObj;

                if(resObj == null)
                {
                    return string.Empty;
                }

                var selectedAccountObj = selectedAccount.ToJsonObj();

                if( selectedAccountObj == null)
                {
                    return string.Empty;
                }

                resObj["selected_desktop_account"] = selectedAccountObj;

                return JsonConvert.SerializeObject(resObj, Formatting.None);
            }
            catch
            {
                return string.Empty;
            }
        }

        public class Result
        {
            public bool succeeded { get; set; }
            public string message { get; set; }
            public bool is_canceled { get; set; }
            public bool change_win_login { get; set; }
            
            public Result()
            {
                Clear();
            }

            public void Clear()
            {
                succeeded = false;
                message = string.Empty;
                is_canceled=false;
                change_win_login = false;
            }

            public string ToJson()
            {
                var resObject = new JObject()
                {
                    ["succeeded"] = succeeded,
                    ["message"] = message,
                    ["is_canceled"] = is_canceled,
                    ["change_win_login"] = change_win_login,
                };

                return JsonConvert.SerializeObject(resObject, Formatting.None);
            }

            /// <summary>
            /// Builds {"result":{"succeeded":false,"change_win_login":true,"is_canceled":true}},
            /// the same shape ParseResponse reads, so parsing it gives a failed, cancelled result
            /// with change_win_login set.
            /// </summary>
            static public string CreateChangeWinLoginResponseJson()
            {
                var resObj = new JObject();

                resObj["succeeded"] = false;
                resObj["change_win_login"] = true;
                resObj["is_canceled"] = true;

                var responseObj = new JObject();

                responseObj["result"] = resObj;

                return JsonConvert.SerializeObject(responseObj, Formatting.None);
            }
        }

        public class DesktopAccount
        {
            public AccountInfo accountInfo { get; set; }
            public bool isPsersonal { get; set; }
            public bool isUpdated { get; set; }
            public bool isOfflineLogin { get; set; }

            public DesktopAccount()
            {
                accountInfo = null;
                isPsersonal = false;
                isUpdated = false;
                isOfflineLogin = false;
            }

            /// <summary>
            /// With isPsersonal set, the localized personal-settings label is appended after a
            /// space; a missing accountInfo gives an empty name.
            /// </summary>
            public string Name
            {
                get
                {
                    if (accountInfo == null)
                    {
                        return string.Empty;
                    }

                    if ( isPsersonal == true )
                    {
                        return accountInfo.username + " " + Resources.RcStrPersonalSettings;
                    }

                    return accountInfo.username;
                }
            }

            public string TipName
            {
                get {
                    if( accountInfo == null)
                    {
                        return string.Empty;
                    }

                    var username = accountInfo.username;

                    // Breaks a long username for a tooltip by inserting a newline every 50
                    // characters, up to position 200. Working down from 200 keeps the lower insert
                    // positions valid. For a 120-character name, 100 and then 50 match, giving
                    // lines of 50, 50 and 20 characters. A name exactly 100 long gets a break only
                    // at 50, because the test is strictly greater.
                    for (var i = 200; i > 0; i -= 50)
                    {
                        if (username.Length > i)
                        {
                            username = username.Insert(i, "\n");
                        }
                    }

                    if (isPsersonal == true)
                    {
                        return username + " " + Resources.RcStrPersonalSettings;
                    }

                    return username;
                }
            }

            /// <summary>
            /// Puts null accountInfo first: a null argument counts as smaller, two missing
            /// accountInfo values are equal, and otherwise usernames are compared ignoring case.
            /// </summary>
            public int CompareTo(DesktopAccount comparePart)
            {
                if( comparePart == null)
                {
                    return 1;
                }
                else if( comparePart.accountInfo == null && accountInfo == null)
                {
                    return 0;
                }
                else if (comparePart.accountInfo == null)
                {
                    return 1;
                }
                else if (accountInfo == null)
                {
                    return -1;
                }

                return string.Compare(accountInfo.username, comparePart.accountInfo.username, true);
            }

            public void Clear()
            {
                accountInfo = null;
                isPsersonal = false;
                isUpdated = false;
                isOfflineLogin = false;
            }

            public DesktopAccount Clone()
            {
                // MemberwiseClone copies the three flags; accountInfo is then replaced with
                // accountInfo.Clone(), or null when accountInfo is null.
                var newObj = (DesktopAccount)this.MemberwiseClone();

                newObj.accountInfo = accountInfo?.Clone();

                return newObj;
            }

            public bool IsEmpty() { return  accountInfo == null || accountInfo.IsEmpty(); }

            /// <summary>
            /// Returns null for an empty account or on any failure; otherwise it returns
            /// accountInfo's JSON with is_psersonal, is_updated and is_offline_login keys added.
            /// </summary>
            public JObject ToJsonObj()
            {
                if (IsEmpty() == true)
                {
                    return null;
                }
                try
                {
                    var desktopAccountInfoObj = accountInfo.ToJsonObj();

                    if (desktopAccountInfoObj == null)
                    {
                        return null;
                    }

                    desktopAccountInfoObj["is_psersonal"] = isPsersonal;
                    desktopAccountInfoObj["is_updated"] = isUpdated;
                    desktopAccountInfoObj["is_offline_login"] = isOfflineLogin;

                    return desktopAccountInfoObj;
                }
                catch
                {
                    return null;
                }
            }

            public string ToDebugString()
            {
                var jsonObj = ToJsonObj();

                if (jsonObj == null)
                {
                    return string.Empty;
                }

                // The password key is removed so that the debug string can be logged without it.
                jsonObj.Remove("password");

                return JsonConvert.SerializeObject(jsonObj, Formatting.None);
            }
        }
    }
}
