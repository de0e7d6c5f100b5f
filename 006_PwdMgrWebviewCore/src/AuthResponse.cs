/*
 * Holds the outcome of a login attempt and sends it as compact JSON to a parent process. Callers
 * fill the two session strings, then mark success or failure with SetResultOfSuccess or
 * SetResultOfFailure, then call SendResponse. SendResponse serializes the fields through
 * CreateResponse and passes the text on with the given session id. The constructor runs Clear, so
 * the strings start as empty rather than null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace PwdMgrWebviewCore
{
    internal class AuthResponse
    {
        // Response定義

        public string onegate_session { get; set; }
        public string pex_session { get; set; }
        public bool result { get; set; }
        public bool call_web_api { get; set; }
        public int http_status { get; set; }
        public string err_reason { get; set; }
        public bool client_cert_notfound_error { get; set; }

        public AuthResponse()
        {
            Clear();
        }

        public void Clear()
        {
            onegate_session = string.Empty;
            pex_session = string.Empty;
            result = false;
            call_web_api = false;
            http_status = 0;
            err_reason = string.Empty;
            client_cert_notfound_error = false;
        }

        /// <summary>
        /// Complete means both session values are present. One empty or null value makes this
        /// false, whatever result holds.
        /// </summary>
        public bool IsCompleted()
        {
            if (string.IsNullOrEmpty(onegate_session) || string.IsNullOrEmpty(pex_session))
            {
                return false;
            }

            return true;
        }

        public void SetResultOfSuccess()
        {
            result = true;
            http_status = 200;
            err_reason = string.Empty;
        }

        /// <summary>
        /// The status is stored as given. A status of zero or less is later left out of the JSON,
        /// and so is an empty reason.
        /// </summary>
        public void SetResultOfFailure(int status, string reason)
        {
            result = false;
            http_status = status;
            err_reason = reason;
        }

        // 応答メッセージ送信
        public bool SendResponse(string sessionId)
        {
            string strResponse = CreateResponse();
            // The session values stay out of the log.
            Trace.WriteLine($"result={result} http_status={http_status} err_reason={err_reason}", "Response");
            // Returns the bool from ResponseToParentProcess unchanged.
            return WrapForCS.ExecCtrlWrap.ResponseToParentProcess(sessionId, strResponse);
        }

        // 返却データ作成
        private string CreateResponse()
        {
            // The keys result, call_web_api, pex_session and onegate_session are always written.
            // For example, after SetResultOfSuccess the text has http_status 200 and no err_reason
            // key; after SetResultOfFailure(0, "") neither optional key appears.
            try
            {
                var json = new JObject();
                json["result"] = result;
                json["call_web_api"] = call_web_api;
                json["pex_session"] = pex_session;
                json["onegate_session"] = onegate_session;
                if (http_status > 0)
                {
                    json["http_status"] = http_status;
                }
                if (!string.IsNullOrEmpty(err_reason))
                {
                    json["err_reason"] = err_reason;
                }
                return JsonConvert.SerializeObject(json, Formatting.None);
            }
            catch
            {
            }
            // If building or serializing throws, the parent gets an empty JSON object with no
            // result key instead of an exception.
            return "{}";
        }
    }
}
