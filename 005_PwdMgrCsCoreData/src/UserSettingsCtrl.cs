/*
 * Keeps one user's SSO settings in memory and moves them to and from JSON exchanged with
 * OneGateCtrlWrap. LoadUserData serializes a KeyObj and a RequestObj and calls the wrapper. It
 * then reads the status JSON into ExResultInfo and parses the returned data into a UserDataObj,
 * which gates each SSO list on license and permission flags. SaveUserData turns a UserDataObj into
 * JSON limited to the chosen DATA_CATEGORY flags, always marked as an override, and reports the
 * outcome in a SaveResult instead of throwing. Store errors reported during a load surface as
 * SecureStorageException, raised only after the data has been parsed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PwdMgrCsCore.Properties;
using WrapForCS;

namespace PwdMgrCsCore.Data
{
    public class UserSettingsCtrl
    {
        /// <summary>
        /// These bit flags can be combined, and ToJsonObj writes one block per set bit. For
        /// example, ONEGATE_WEB_SSO | PERSONAL_WEB_SSO (0x09) writes only the shared and personal
        /// web lists. ALL (0xffff) covers the six defined bits and more; NONE sets no bits, so
        /// ToJsonObj with NONE writes only the header fields.
        /// </summary>
        [Flags]
        public enum DATA_CATEGORY : int
        {
            NONE = 0x0,
            ONEGATE_WEB_SSO = 0x00000001,
            ONEGATE_APP_SSO = 0x00000002,
            ONEGATE_OS_SSO = 0x00000004,
            PERSONAL_WEB_SSO = 0x00000008,
            PERSONAL_APP_SSO = 0x00000010,
            PERSONAL_OS_SSO = 0x00000020,
            ALL = 0xffff,
        }

        /// <summary>
        /// In-memory form of one user's data. The constructor and Clear leave every list and nested
        /// object non-null, and a last_updated of DateTime(0) means there is no timestamp.
        /// </summary>
        public class UserDataObj
        {
            public OneGateUserInfo user_info { get; set; }
            public DateTime last_updated { get; set; }
            public bool has_secure_storage_error { get; set; }
            public bool is_offline_login { get; set; }
            public bool is_desktop_sso { get; set; }
            public bool is_invalid_session { get; set; }
            public List<WebSsoData> web_sso_data { get; set; }
            public List<WebSsoData> web_sso_personal_data { get; set; }
            public List<AppSsoData> app_sso_data { get; set; }
            public List<AppSsoData> app_sso_win_personal_data { get; set; }
            public List<AppSsoData> app_sso_mobile_personal_data { get; set; }
            public List<AppSsoData> app_sso_mac_personal_data { get; set; }
            public OsAccountData os_sso_data { get; set; }
            public OsAccountData os_sso_personal_data { get; set; }

            public UserDataObj()
            {
                user_info = new OneGateUserInfo();
                last_updated = new DateTime(0);
                has_secure_storage_error = false;
                is_offline_login = false;
                is_desktop_sso = false;
                is_invalid_session = false;
                web_sso_data = new List<WebSsoData>();
                web_sso_personal_data = new List<WebSsoData>();
                app_sso_data = new List<AppSsoData>();
                app_sso_win_personal_data = new List<AppSsoData>();
                app_sso_mobile_personal_data = new List<AppSsoData>();
                app_sso_mac_personal_data = new List<AppSsoData>();
                os_sso_data = new OsAccountData();
                os_sso_personal_data = new OsAccountData();
            }
            /// <summary>
            /// Lists and nested objects are emptied in place rather than replaced, so any
            /// references to them held elsewhere see the cleared contents.
            /// </summary>
            public void Clear()
            {
                user_info.Clear();
                last_updated = new DateTime(0);
                has_secure_storage_error = false;
                is_offline_login = false;
                is_desktop_sso = false;
                is_invalid_session = false;
                web_sso_data.Clear();
                web_sso_personal_data.Clear();
                app_sso_data.Clear();
                app_sso_win_personal_data.Clear();
                app_sso_mobile_personal_data.Clear();
                app_sso_mac_personal_data.Clear();
                os_sso_data.Clear();
                os_sso_personal_data.Clear();
            }
            public UserDataObj Clone()
            {
                // MemberwiseClone copies the flags, the timestamp and the user_info reference.
                // user_info is not replaced below, so the clone and the source share one
                // OneGateUserInfo. Every list and both OS objects, by contrast, are rebuilt from
                // element Clone calls.
                UserDataObj target = (UserDataObj)this.MemberwiseClone();
                target.web_sso_data = new List<WebSsoData>();
                foreach (WebSsoData wrsrc in web_sso_data)
                {
                    target.web_sso_data.Add(wrsrc.Clone());
                }
                target.web_sso_personal_data = new List<WebSsoData>();
                foreach (WebSsoData wrsrc in web_sso_personal_data)
                {
                    target.web_sso_personal_data.Add(wrsrc.Clone());
                }
                target.app_sso_data = new List<AppSsoData>();
                foreach (AppSsoData arsrc in app_sso_data)
                {
                    target.app_sso_data.Add(arsrc.Clone());
                }
                target.app_sso_win_personal_data = new List<AppSsoData>();
                foreach (AppSsoData arsrc in app_sso_win_personal_data)
                {
                    target.app_sso_win_personal_data.Add(arsrc.Clone());
                }
                target.app_sso_mobile_personal_data = new List<AppSsoData>();
                foreach (AppSsoData arsrc in app_sso_mobile_personal_data)
                {
                    target.app_sso_mobile_personal_data.Add(arsrc.Clone());
                }
                target.app_sso_mac_personal_data = new List<AppSsoData>();
                foreach (AppSsoData arsrc in app_sso_mac_personal_data)
                {
                    target.app_sso_mac_personal_data.Add(arsrc.Clone());
                }
                target.os_sso_data = os_sso_data.Clone();
                target.os_sso_personal_data = os_sso_personal_data.Clone();
                return target;
            }
            /// <summary>
            /// Only user_info decides emptiness, so a user with filled lists but empty user info
            /// still counts as empty.
            /// </summary>
            public bool IsEmpty()
            {
                return user_info.IsEmpty();
            }
            /// <summary>
            /// Writes into target, not into this object. user_info is cloned so target gets its own
            /// copy; target's SSO lists are left untouched.
            /// </summary>
            public void CopyBaseInfo(UserDataObj target)
            {
                target.user_info = this.user_info.Clone();
                target.last_updated = this.last_updated;
            }
            public bool FromJsonObj(JObject elm)
            {
                // Clear runs first, so after a false return the object holds only what was read
                // before the failure, never data left from an earlier load.
                Clear();
                if (elm.Type != JTokenType.Object)
                {
                    return false;
                }
                try
                {
                    is_offline_login = JsonDataCtrl.GetBool(elm, "is_offline_login", false);
                    is_desktop_sso = JsonDataCtrl.GetBool(elm, "is_desktop_sso", false);
                    is_invalid_session = JsonDataCtrl.GetBool(elm, "is_invalid_session", false);

                    user_info.username = JsonDataCtrl.GetString(elm, "smarton_user_id", string.Empty);
                    last_updated = JsonDataCtrl.GetDateTime(elm, "last_updated", 0);
                    user_info.employee_id = JsonDataCtrl.GetString(elm, "employee_id", string.Empty);
#pragma warning disable CS0168
                    // Each optional block is read in its own try with an empty catch. A missing
                    // block gives null and is skipped. A value that is not an object makes the
                    // cast throw, and that exception is swallowed, leaving those user_info flags
                    // as Clear set them.
                    try
                    {
                        var license_json = (JObject)elm["onegate_license"];
                        if (license_json != null)
                        {
                            user_info.enable_autofill_sso = JsonDataCtrl.GetBool(license_json, "sso", false);
                            user_info.enable_desktop_sso = JsonDataCtrl.GetBool(license_json, "pc_login", false);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        var permission_json = (JObject)elm["permission"];
                        if (permission_json != null)
                        {
                            // The permission is stored inverted: "disable_personal_sso": true
                            // gives enable_personal_sso false, and a permission block without that
                            // key gives true.
                            user_info.enable_personal_sso = !JsonDataCtrl.GetBool(permission_json, "disable_personal_sso", false);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        var common_json = (JObject)elm["common"];
                        if (common_json != null)
                        {
                            user_info.offline_login_expiration = JsonDataCtrl.GetInt32(common_json, "offline_login_expiration", 0);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
#pragma warning restore CS0168
                    // The flags read above must be set before this point. Shared lists are parsed
                    // only under the autofill license, and personal lists only when personal SSO
                    // is also allowed; list data in the JSON is ignored when its flag is off.
                    if (user_info.enable_autofill_sso)
                    {
                        WebSsoData.SsoJsonObjToWebSsoDataList(elm, web_sso_data);
                        AppSsoData.SsoJsonObjToAppSsoDataList(elm, app_sso_data);
                        if (user_info.enable_personal_sso)
                        {
                            WebSsoData.SsoJsonObjToPersonalWebSsoDataList(elm, web_sso_personal_data);
                            AppSsoData.SsoJsonObjToPersonalAppSsoDataList(elm, app_sso_win_personal_data, app_sso_mobile_personal_data, app_sso_mac_personal_data);
                        }
                    }
                    if (user_info.enable_desktop_sso)
                    {
                        OsAccountData.SsoJsonObjToOsSsoData(elm, os_sso_data);
                        if (user_info.enable_personal_sso)
                        {
                            OsAccountData.SsoJsonObjToPersonalOsSsoData(elm, os_sso_personal_data);
                        }
                    }
                    // Returns true even when one of the optional blocks above failed, because
                    // those failures are swallowed.
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            public bool FromJsonString(string json)
            {
                // Text that is not valid JSON, or whose root is not an object, makes JObject.Parse
                // throw, and the method then returns false.
                try
                {
                    JObject elm = JObject.Parse(json);
                    return FromJsonObj(elm);
                }
                catch
                {
                    return false;
                }
            }

            public string ToJsonString(DATA_CATEGORY category, bool is_override)
            {
                JObject elm_json = ToJsonObj(category, is_override);
                // Formatting.None produces compact JSON with no whitespace.
                return JsonConvert.SerializeObject(elm_json, Formatting.None);
            }
            public JObject ToJsonObj(DATA_CATEGORY category, bool is_override)
            {
                // "override" is present only when is_override is true. smarton_user_id and
                // last_updated are always written, and each category bit adds its block in turn.
                // For example, ONEGATE_OS_SSO | PERSONAL_OS_SSO (0x24) adds only the two OS
                // blocks.
                JObject elm_json = new JObject();

                if (is_override)
                {
                    elm_json["override"] = true;
                }
                elm_json["smarton_user_id"] = user_info.username;
                // Written as Unix seconds, the form FromJsonObj reads (DateTime(0) means none).
                elm_json["last_updated"] = this.last_updated.Ticks == 0 ? 0 : new DateTimeOffset(this.last_updated).ToUnixTimeSeconds();

                if (category.HasFlag(DATA_CATEGORY.ONEGATE_WEB_SSO))
                {
                    WebSsoData.WebSsoDataListToSsoJsonObj(web_sso_data, elm_json);
                }
                if (category.HasFlag(DATA_CATEGORY.ONEGATE_APP_SSO))
                {
                    AppSsoData.AppSsoDataListToSsoJsonObj(app_sso_data, elm_json);
                }
                if (category.HasFlag(DATA_CATEGORY.PERSONAL_WEB_SSO))
                {
                    WebSsoData.PersonalWebSsoDataListToSsoJsonObj(web_sso_personal_data, elm_json);
                }
                if (category.HasFlag(DATA_CATEGORY.PERSONAL_APP_SSO))
                {
                    AppSsoData.PersonalAppSsoDataListToSsoJsonObj(app_sso_win_personal_data, app_sso_mobile_personal_data, app_sso_mac_personal_data, elm_json);
                }
                if (category.HasFlag(DATA_CATEGORY.ONEGATE_OS_SSO))
                {
                    OsAccountData.OsSsoDataListToSsoJsonObj(os_sso_data, elm_json);
                }
                if (category.HasFlag(DATA_CATEGORY.PERSONAL_OS_SSO))
                {
                    OsAccountData.PersonalOsSsoDataListToSsoJsonObj(os_sso_personal_data, elm_json);
                }

                return elm_json;
            }
        }

        /// <summary>
        /// Serializes SaveUserData calls so that only one UpdateOneGateUserData call runs at a
        /// time; LoadUserData does not take this lock.
        /// </summary>
        private static readonly object LockHandler = new object();

        /// <summary>
        /// Returns true when at least one of the six defined bits is set. ALL gives true and NONE
        /// gives false; a value with only undefined bits, such as 0x40, also gives false.
        /// </summary>
        public static bool IsValidCategory(DATA_CATEGORY category)
        {
            if (category.HasFlag(DATA_CATEGORY.ONEGATE_WEB_SSO))
            {
                return true;
            }
            if (category.HasFlag(DATA_CATEGORY.ONEGATE_APP_SSO))
            {
                return true;
            }
            if (category.HasFlag(DATA_CATEGORY.ONEGATE_OS_SSO))
            {
                return true;
            }
            if (category.HasFlag(DATA_CATEGORY.PERSONAL_WEB_SSO))
            {
                return true;
            }
            if (category.HasFlag(DATA_CATEGORY.PERSONAL_APP_SSO))
            {
                return true;
            }
            if (category.HasFlag(DATA_CATEGORY.PERSONAL_OS_SSO))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serialized as-is with JsonConvert, so the property names become the JSON keys:
        /// {"onegate_user":...} for KeyObj and {"category":[...]} for RequestObj.
        /// </summary>
        public class KeyObj
        {
            public KeyObj() { }
            public string onegate_user { get; set; }
        }
        public class RequestObj
        {
            public RequestObj()
            {
                category = new List<string>();
            }
            public List<string> category { get; set; }
        }

        /// <summary>
        /// Parsed from the status JSON that the wrappers fill in. A default instance has Succeeded
        /// false, which LoadUserData treats as failure.
        /// </summary>
        public class ExResultInfo
        {
            public bool Succeeded = false;               // 呼び出しの成否
            public string Message = string.Empty;        // 呼び出しのメッセージ
            public List<StoreErrorInfo> StoreErrors = new List<StoreErrorInfo>();        // 保存領域のエラー

            public class StoreErrorInfo
            {
                public bool KeyError = false;            // 暗号鍵に異常があった場合 true がセットされる
                public bool TypeError = false;           // 保存先の不整合があった場合 true がセットされる
                public int StoreType = (int)STORE_TYPE.UNKNOWN;     // 保存先
                public string Name = string.Empty;       // アイテム名
                public enum STORE_TYPE : int
                {
                    UNKNOWN = 0,    // 不明
                    DEFAULT = 1,    // 通常保存
                    PIN = 2,        // PIN 保存
                    CERT = 3        // 証明書保存
                }
                public bool FromJsonObj(JObject obj)
                {
                    // Returns false for null input or when a read throws. A missing "type" gives
                    // 0, which is STORE_TYPE.UNKNOWN.
                    if (obj == null)
                    {
                        return false;
                    }
                    try
                    {
                        Name = JsonDataCtrl.GetString(obj, "name", string.Empty);
                        KeyError = JsonDataCtrl.GetBool(obj, "key_error", false);
                        TypeError = JsonDataCtrl.GetBool(obj, "type_error", false);
                        StoreType = JsonDataCtrl.GetInt32(obj, "type", 0);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            public bool FromJsonStr(string json)
            {
                if (string.IsNullOrEmpty(json))
                {
                    return false;
                }
                try
                {
                    // Fields are assigned as they are read, so when a later step throws, Succeeded
                    // and Message keep the values already set even though the method returns
                    // false.
                    JObject json_obj = JObject.Parse(json);
                    Succeeded = JsonDataCtrl.GetBool(json_obj, "succeeded", false);
                    Message = JsonDataCtrl.GetString(json_obj, "message", string.Empty);
                    JToken errors_obj = json_obj["crypto_errors"];
                    if (errors_obj != null && errors_obj.Type == JTokenType.Array)
                    {
                        // Each element is cast to JObject. A non-object element throws and ends
                        // the whole parse with false, whereas an object whose own parse fails is
                        // simply skipped.
                        foreach (JObject error_obj in errors_obj)
                        {
                            StoreErrorInfo info = new StoreErrorInfo();
                            if (info.FromJsonObj(error_obj))
                            {
                                StoreErrors.Add(info);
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

            /// <summary>
            /// Produces one line with one parenthesized group per store error, for example
            /// "Succeeded: False Message: m (Name: a KeyError: True TypeError: False StoreType:
            /// 1)".
            /// </summary>
            public override string ToString()
            {
                StringBuilder text = new StringBuilder();

                text.Append("Succeeded: " + this.Succeeded.ToString());
                text.Append(" Message: " + this.Message);

                foreach (var error in StoreErrors)
                {
                    text.Append(" (Name: " + error.Name);
                    text.Append(" KeyError: " + error.KeyError.ToString());
                    text.Append(" TypeError: " + error.TypeError.ToString());
                    text.Append(" StoreType: " + error.StoreType.ToString());
                    text.Append(")");
                }
                return text.ToString();
            }
        }

        // 暗号化情報の読み込み時に暗号鍵に異常があった場合にスローされる例外
        public class SecureStorageException : Exception
        {
            /// <summary>
            /// The parsed status, kept so callers can inspect each store error; the base message
            /// already includes its ToString text.
            /// </summary>
            public ExResultInfo ResultInfo;

            public SecureStorageException(string message, ExResultInfo info) : base(message + " " + info.ToString())
            {
                this.ResultInfo = info;
            }
        }

        // OneGate ユーザー情報アカウント読み込み
        public static void LoadUserData(KeyObj key, RequestObj req_obj, out UserDataObj user_obj)
        {
            try
            {
                // Assigned before any step that can throw. Because out writes straight to the
                // caller's variable, a caller that initialized that variable beforehand still
                // holds the parsed data, with has_secure_storage_error set, after a
                // SecureStorageException.
                user_obj = new UserDataObj();

                string key_str = JsonConvert.SerializeObject(key);
                string req_str = JsonConvert.SerializeObject(req_obj);
                StringBuilder res_str = new StringBuilder();
                StringBuilder rsp_str = new StringBuilder();

                // The wrapper fills res_str with the user data JSON parsed further down, and
                // rsp_str with the status JSON read into ExResultInfo.
                bool ret_func = OneGateCtrlWrap.LoadOneGateUserData(key_str, req_str, res_str, rsp_str);

                // 呼び出し結果情報の取得
                ExResultInfo info = new ExResultInfo();
                string message = string.Empty;
                // An empty status string leaves info at its defaults, so Succeeded stays false and
                // the check below throws with an empty message, even if the wrapper returned true.
                if (rsp_str.Length > 0)
                {
                    Trace.WriteLine(rsp_str, "LoadOneGateUserData result");
                    info.FromJsonStr(rsp_str.ToString());
                    message = info.Message;
                }
                if (!ret_func || !info.Succeeded)
                {
                    throw new Exception(message);
                }

                JObject elm = JObject.Parse(res_str.ToString());
                if (!user_obj.FromJsonObj(elm))
                {
                    throw new Exception("Failed to parse the response JSON");
                }

                // 暗号化情報に問題があった場合には SecureStorageException が Throw される
                if (info.StoreErrors.Count > 0)
                {
                    // The flag is set on the already parsed object before throwing, so a caller
                    // can still use the loaded data.
                    user_obj.has_secure_storage_error = true;
                    throw new SecureStorageException("Failed to load user information.", info);
                }
            }
            catch (SecureStorageException e)
            {
                // SecureStorageException passes through unchanged. Every other exception,
                // including those thrown above, is rewrapped with the prefix joined directly to
                // its message, with no space between them.
                throw e;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load user information." + ex.Message);
            }
        }
        // 保存結果
        public class SaveResult
        {
            /// <summary>
            /// Result is true only when the update call succeeds; the Err flags and ErrMsg are
            /// filled only from a failure response.
            /// </summary>
            public bool Result { get; set; }
            public bool ErrIsOfflineLogin { get; set; }
            public bool ErrIsInvalidSession { get; set; }
            public bool ErrIsConnectionFailed { get; set; }
            public string ErrMsg { get; set; }
            public SaveResult()
            {
                Result = false;
                ErrIsOfflineLogin = false;
                ErrIsInvalidSession = false;
                ErrIsConnectionFailed = false;
                ErrMsg = string.Empty;
            }
            public override string ToString()
            {
                StringBuilder text = new StringBuilder();
                text.Append("Result:").Append(Result);
                text.Append(" ErrMsg:").Append(ErrMsg);
                text.Append(" ErrIsOfflineLogin:").Append(ErrIsOfflineLogin);
                text.Append(" ErrIsInvalidSession:").Append(ErrIsInvalidSession);
                text.Append(" ErrIsConnectionFailed:").Append(ErrIsConnectionFailed);
                return text.ToString();
            }
        }

        // OneGate ユーザー情報アカウント書き込み
        public static SaveResult SaveUserData(KeyObj key, UserDataObj user_obj, DATA_CATEGORY category)
        {
            // Created before the try so every path can return it; any exception inside the try
            // ends up in ErrMsg with Result false.
            SaveResult saveRes = new SaveResult();
            try
            {
                StringBuilder retmsg = new StringBuilder();
                StringBuilder rspstr = new StringBuilder();
                // Only serialization and the wrapper call are locked. The early return on success
                // releases the lock, and the failure handling below runs outside it.
                lock (LockHandler)
                {
                    string key_str = JsonConvert.SerializeObject(key, Newtonsoft.Json.Formatting.None);
                    // Always built with is_override true, so the request carries "override": true.
                    string req_str = user_obj.ToJsonString(category, true);
                    bool ret = OneGateCtrlWrap.UpdateOneGateUserData(key_str, req_str, retmsg, rspstr);
                    if (ret)
                    {
                        saveRes.Result = true;
                        return saveRes; // 成功
                    }
                }
                JObject json_obj = null;
                try
                {
                    // After a failed call, rspstr is parsed as JSON. If it cannot be parsed, only
                    // retmsg is reported and all the Err flags stay false.
                    json_obj = JObject.Parse(rspstr.ToString());
                }
                catch
                {
                    saveRes.ErrMsg = "Failed to update user information. " + retmsg.ToString();
                    return saveRes;
                }

                saveRes.ErrIsOfflineLogin = JsonDataCtrl.GetBool(json_obj, "is_offline_login", false);
                saveRes.ErrIsInvalidSession = JsonDataCtrl.GetBool(json_obj, "is_invalid_session", false);
                saveRes.ErrIsConnectionFailed = JsonDataCtrl.GetBool(json_obj, "is_connection_failed", false);
                var errmsg = JsonDataCtrl.GetString(json_obj, "message", string.Empty);
                var reasonmsg = JsonDataCtrl.GetString(json_obj, "reason_msg", string.Empty);
                // When a reason is present it is appended after a space. For example, message
                // "Update failed" and reason_msg "timeout" give "Update failed timeout".
                if (reasonmsg.Length > 0)
                {
                    saveRes.ErrMsg = errmsg + " " + reasonmsg;
                }
                else
                {
                    saveRes.ErrMsg = errmsg;
                }
                return saveRes;
            }
            catch (Exception ex)
            {
                saveRes.ErrMsg = ex.Message;
                return saveRes;
            }
        }
    }
}
