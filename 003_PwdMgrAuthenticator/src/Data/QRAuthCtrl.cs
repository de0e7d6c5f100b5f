/*
 * Supports QR sign-in in three steps: fetching a user's registered authenticators, building the
 * compressed QR payload that carries a PIN encrypted for each of them, and loading the user's
 * offline cache after a QR sign-in. The authenticator list from GetAuthenticators is the input
 * CreateQRString expects. Each step goes through native DesktopSsoCtrlWrap calls and exchanges
 * JSON text through StringBuilder buffers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PwdMgrCsCore.Data;
using WrapForCS;

namespace PwdMgrAuthenticator.Data
{
    public static class QRAuthCtrl
    {
        static public bool GetAuthenticators(
            string onegate_userid, 
            out StringBuilder userInfo, 
            out List<PwdMgrCsCore.Data.DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance> authenticators)
        {
            // Both out values are created before any early return, so callers always get a
            // non-null builder and list, which are empty on failure.
            userInfo = new StringBuilder();
            authenticators = new List<PwdMgrCsCore.Data.DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance>();

            System.Diagnostics.Trace.WriteLine(onegate_userid, "Authenticator information.");

            if (string.IsNullOrEmpty(onegate_userid)  == true)
            {
                return false;
            }


            try
            {
                var sbResJson = new StringBuilder();

                if (WrapForCS.DesktopSsoCtrlWrap.GetAuthenticatorInfo(onegate_userid, sbResJson) == false)
                {
                    return false;
                }

                if (DebugCtrl.OutputDebugLog)
                {
                    System.Diagnostics.Trace.WriteLine(sbResJson.ToString(), " ");
                }

                var resObj = JObject.Parse(sbResJson.ToString());

                if (resObj == null || resObj.Type != JTokenType.Object)
                {
                    return false;
                }

                var userId = JsonDataCtrl.GetString(resObj, "userid");
                var employee_id = JsonDataCtrl.GetString(resObj, "employee_id");

                // The reply must be for the requested user, compared ignoring case; a different
                // userid makes the call fail.
                if ( string.Compare(onegate_userid, userId, true) != 0 )
                {
                    System.Diagnostics.Trace.WriteLine(onegate_userid, " The cache userid value is different.");
                    return false;
                }

                System.Diagnostics.Trace.WriteLine(userId, " userid");
                System.Diagnostics.Trace.WriteLine(employee_id, " employee_id");

                var authenticatorsObj = resObj["authenticators"];

                if (authenticatorsObj == null || authenticatorsObj.Type != JTokenType.Array)
                {
                    return false;
                }

                // i starts at -1 and is raised at the top of each pass, so it holds the zero-based
                // array index, skipped entries included, for the error log.
                var i = -1;

                // The foreach casts each element to JObject outside the inner try, so a non-object
                // element is caught by the outer catch and the whole call returns false.
                foreach ( JObject authenticatorObj in authenticatorsObj )
                {
                    i++;

                    try
                    {

                        var authenticator = new PwdMgrCsCore.Data.DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance();

                        authenticator.apid = JsonDataCtrl.GetString(authenticatorObj, "apid");

                        // Entries without an apid are skipped. An entry whose public key fails to
                        // import is logged and dropped, and the remaining entries are still read.
                        if (string.IsNullOrEmpty(authenticator.apid) )
                        {
                            continue;
                        }

                        authenticator.nickname = JsonDataCtrl.GetString(authenticatorObj, "nickname");

                        var szPublicKey = JsonDataCtrl.GetString(authenticatorObj, "publicKey");

                        authenticator.ImportRSAPublicKeyBase64(szPublicKey);

                        authenticators.Add(authenticator);
                    }
                    catch( Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine( ex.Message, " Authenticator import error." + i.ToString() + ": ");
                    }
                }

                // At least one usable authenticator is required; userInfo is filled only after
                // this check, and holds just userid and employee_id.
                if(authenticators.Count == 0 )
                {
                    return false;
                }

                var userInfoObj = new JObject();

                userInfoObj["userid"] = userId;
                userInfoObj["employee_id"] = employee_id;

                userInfo.Append(JsonConvert.SerializeObject(userInfoObj, Formatting.None));

                return true;
            }
            catch
            {
                return false;
            }

        }

        static public string CreateQRString(
            List<PwdMgrCsCore.Data.DesktopSsoDataCtrl.QRMessage.AuthenticatorInstance> authenticators,
            string pin,
            long expiration_unixtime)
        {
            // A null list throws, but an empty list passes and yields a payload with an empty
            // secret array.
            if(authenticators == null )
            {
                throw new Exception("Authenticator is not registered.");
            }

            var secret = new JArray();

            foreach ( var authenticator in authenticators)
            {
                // Each authenticator gets its own encrypted copy of the same PIN, built from the
                // authenticator, its apid, the PIN and the expiration time.
                var szEncryptedPin = PwdMgrCsCore.Data.DesktopSsoDataCtrl.QRMessage.Pin.EncryptionWithEasyAES(
                    authenticator,
                    authenticator.apid,
                    pin,
                    expiration_unixtime);

                var oneSecret = new JObject();

                oneSecret["apid"] = authenticator.apid;
                oneSecret["pin"] = szEncryptedPin;

                secret.Add( oneSecret );
            }

            var message = new JObject
            {
                ["secret"] = secret,
                ["expiration"] = expiration_unixtime
            };

            // The payload is {"secret":[{"apid","pin"},...],"expiration":unixtime}, serialized
            // without indentation and handed to GzipCtrl.CompressToBase64, whose result is
            // returned.
            return DesktopSsoDataCtrl.GzipCtrl.CompressToBase64( JsonConvert.SerializeObject(message, Formatting.None));
        }

        /// <summary>
        /// Reads the offline cache of the user whose QR sign-in succeeded into lastAuthResponse.
        /// Offline sign-in lasts offline_login_expiration days from the user data's last_updated;
        /// a cache past that, or of a user without offline sign-in, is deleted and the call throws.
        /// </summary>
        static public void LoadOfflineCache(string userinfo, DesktopSsoAuthResponse lastAuthResponse)
        {
            var res_cache_buffer = new StringBuilder();
            if (!DesktopSsoCtrlWrap.GetDesktopSsoOfflineCache(userinfo, res_cache_buffer))
            {
                throw new Exception("Failed to call the function.");
            }
            // ParseResponse returns true for a well-formed failed result, so succeeded is checked
            // separately and its message becomes the exception text.
            if (!lastAuthResponse.ParseResponse(res_cache_buffer.ToString()))
            {
                throw new Exception("Failed to parse the cache.");
            }
            if (!lastAuthResponse.result.succeeded)
            {
                throw new Exception(lastAuthResponse.result.message);
            }
            Trace.WriteLine(lastAuthResponse.userDataObj.user_info.offline_login_expiration, " offline_login_expiration");
            // A value of 0 or less means offline sign-in is off. For example, an
            // offline_login_expiration of 7 keeps the cache valid until seven days after
            // last_updated, measured against the local clock.
            if (lastAuthResponse.userDataObj.user_info.offline_login_expiration > 0)
            {
                Trace.WriteLine(lastAuthResponse.userDataObj.last_updated.ToString(), " last_updated");
                var expiration = lastAuthResponse.userDataObj.last_updated.AddDays(lastAuthResponse.userDataObj.user_info.offline_login_expiration);
                Trace.WriteLine(expiration.ToString(), " expiration");
                if (expiration < DateTime.Now)
                {
                    // The cache is deleted before throwing so that a stale cache is not read
                    // again.
                    DesktopSsoCtrlWrap.ClearOfflineCache(userinfo);
                    throw new Exception("Cache expired.");
                }
            }
            else
            {
                DesktopSsoCtrlWrap.ClearOfflineCache(userinfo);
                throw new Exception("Offline login is disabled.");
            }
        }
    }
}
