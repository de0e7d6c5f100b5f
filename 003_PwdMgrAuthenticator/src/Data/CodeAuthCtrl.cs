/*
 * Checks a control code by handing the request JSON to the native
 * DesktopSsoCtrlWrap.IsValidCtrlCode call and reading its JSON reply. IsValid serializes the
 * request, parses the reply into the caller's out object, and adds a readable expiration string
 * when the reply gives one. It then turns the reply's err_type into either a localized exception
 * or a false result.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PwdMgrCsCore.Data;
using WrapForCS;
using PwdMgrAuthenticator.Properties;

namespace PwdMgrAuthenticator.Data
{
    static public class CodeAuthCtrl
    {
        
        static public bool IsValid(JObject reqObject, out JObject resObject)
        {
            System.Diagnostics.Trace.WriteLine("Control code validation.");

            try
            {
                // Assigned first so the out parameter holds an object even when a later step
                // throws.
                resObject = new JObject();

                if (DebugCtrl.OutputDebugLog)
                {
                    System.Diagnostics.Trace.WriteLine(reqObject["onegate_userid"], " Request user");
                    System.Diagnostics.Trace.WriteLine(reqObject["ctrl_code"], " Request code");
                    System.Diagnostics.Trace.WriteLine(reqObject["compname"], " Request compname");
                }

                var szReqJson = JsonConvert.SerializeObject(reqObject, Formatting.None);

                var sbResJson = new StringBuilder();

                // A false return from the wrapper means the call itself failed, not that the code
                // was rejected, so it is raised as an exception rather than returned as false.
                if (!WrapForCS.DesktopSsoCtrlWrap.IsValidCtrlCode(szReqJson, sbResJson))
                {
                    System.Diagnostics.Trace.WriteLine(" Failed to call IsValidCtrlCode.");
                    throw new System.Exception(Resources.RcStrErrMsgInvalidCodeAuth);
                }

                if (DebugCtrl.OutputDebugLog)
                {
                    System.Diagnostics.Trace.WriteLine(sbResJson.ToString(), " Response");
                }

                resObject = JObject.Parse(sbResJson.ToString());

                var isValid = JsonDataCtrl.GetBool(resObject, "isvalid");

                System.Diagnostics.Trace.WriteLine(isValid, " is valid");

                var codeType = JsonDataCtrl.GetString(resObject, "ctrl_code_type");

                if (!string.IsNullOrEmpty(codeType))
                {
                    System.Diagnostics.Trace.WriteLine(codeType, " code type");
                }

                var expiration = JsonDataCtrl.GetInt64(resObject, "expiration");

                // Only a positive Unix-seconds value gets expiration_str; 0 or a missing value
                // leaves the reply unchanged. The string uses the local time zone in yyyy/MM/dd
                // HH:mm:ss form.
                if(expiration > 0)
                {
                    resObject["expiration_str"] = DateTimeOffset.FromUnixTimeSeconds(expiration)
                                                                .LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss");

                    System.Diagnostics.Trace.WriteLine(resObject["expiration_str"], " expiration: " + expiration);
                }


                if (isValid)
                {
                    return true;
                }

                var errType = JsonDataCtrl.GetString(resObject, "err_type");

                System.Diagnostics.Trace.WriteLine(errType, " error");

                // A rejected code goes one of three ways: "expired" and "locked" each throw with
                // their own localized message, and any other err_type, including none, returns
                // false with the reply still in resObject.
                if(errType == "expired")
                {
                    throw new System.Exception(Resources.RcStrErrMsgCodeAuthExpired);
                }
                else if(errType == "locked")
                {
                    throw new System.Exception(Resources.RcStrErrMsgCodeAuthTooManyFailed);
                }

                return false;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
