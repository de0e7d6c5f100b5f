/*
 * Holds the input parameters for one login session as public fields, together with checks and
 * defaults. Clear sets every field to an empty or false value, and the constructor calls it, so
 * unset strings are empty, not null. IsValidParameters throws when a required SAML field is
 * missing, and once EnableDesktopSso is true it also demands the user id and APID.
 * InitWebCacheType separately reads a machine-wide registry value to choose the cache mode.
 */
using Microsoft.Win32;
using System;
using PwdMgrWebviewCore.Properties;

namespace PwdMgrWebviewCore
{
    public class Options
    {
        /// <summary>
        /// Values 1 and 2 are the registry numbers that InitWebCacheType maps to UNUSE_REMEMBER_ME
        /// and IN_PRIVATE; NONE is the default.
        /// </summary>
        public enum WEB_CACHE_TYPE
        {
            NONE = 0,
            UNUSE_REMEMBER_ME,
            IN_PRIVATE
        }

        // Trace出力フラグ
        public bool OutputDebugLog = false;
        // Debugモード
        public bool IsDebugMode = false;

        // 入力パラメータ
        public string SessionId;                    // セッション管理用文字列（MyPasswordManagerに送るべきもの）
        public string OneGateSessionId;             // OneGateから払い出されるセッションID
        public string BaseUrl;                      // サービスURL
        public string SamlBinding;                  // “POST”固定
        public string SamlEntityId;                 // tenantのentityの値
        public string SamlRequest;                  // サービス毎のSAMLRequestの値（パラメータの上書き処理を書くかどうかはサービス毎に決めてセットして良いかと）
        public string SamlUrl;                      // サービスのSAML認証用URL
        public string ClientCertificateHash;        // クライアント証明書ハッシュ値
        public string DesktopSsoAuthMethod;         // X-PwdMgr-DesktopSSO-AuthMethod
        public string DesktopSsoUserId;             // X-PwdMgr-DesktopSSO-UserId
        public string DesktopSsoApid;               // X-PwdMgr-DesktopSSO-APID"
        public string CacheDir;                     // キャッシュ配置ディレクトリ
        public WEB_CACHE_TYPE WebCacheType;         // Webキャッシュ状態設定

        public Options()
        {
            Clear();
        }

        public bool EnableDesktopSso()
        {
            return !string.IsNullOrEmpty(DesktopSsoAuthMethod);
        }

        /// <summary>
        /// Only checks that a hash is present, not its form.
        /// </summary>
        public bool HasCertificate()
        {
            if (string.IsNullOrEmpty(ClientCertificateHash))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports failure by throwing an Exception with a resource message; it returns no value.
        /// SamlBinding is compared ignoring case, so "post" passes while null or "GET" fails.
        /// SessionId, OneGateSessionId, ClientCertificateHash and CacheDir are not checked.
        /// </summary>
        public void IsValidParameters()
        {
            if (string.IsNullOrEmpty(BaseUrl) ||
                string.IsNullOrEmpty(SamlUrl) ||
                string.Compare(SamlBinding, "POST", true) != 0 ||
                string.IsNullOrEmpty(SamlEntityId) ||
                string.IsNullOrEmpty(SamlRequest))
            {
                throw new Exception(Resources.RsStrMsgErrInvalidParameters);
            }
            // Desktop SSO is on whenever the auth method is non-empty, and then both header values
            // it sends must be present.
            if (EnableDesktopSso())
            {
                if (string.IsNullOrEmpty(DesktopSsoUserId) ||
                    string.IsNullOrEmpty(DesktopSsoApid))
                {
                    throw new Exception(Resources.RsStrMsgErrInvalidParameters);
                }
            }
        }

        public void Clear()
        {
            // Trace出力
            OutputDebugLog = false;

            // Debugモード
            IsDebugMode = false;

            SessionId = string.Empty;               // セッション管理用文字列（MyPasswordManagerに送るべきもの）
            OneGateSessionId = string.Empty;        // OneGateから払い出されるセッションID
            BaseUrl = string.Empty;                 // サービスURL
            SamlBinding = string.Empty;             // “POST”固定
            SamlEntityId = string.Empty;            // tenantのentityの値
            SamlRequest = string.Empty;             // サービス毎のSAMLRequestの値（パラメータの上書き処理を書くかどうかはサービス毎に決めてセットして良いかと）
            SamlUrl = string.Empty;                 // サービスのSAML認証用URL
            ClientCertificateHash = string.Empty;   // クライアント証明書ハッシュ値
            DesktopSsoAuthMethod = string.Empty;    // X-PwdMgr-DesktopSSO-AuthMethod[Install]==wpm又はBrowser-Extension
            DesktopSsoUserId = string.Empty;        // X-PwdMgr-DesktopSSO-UserId[Install]==Windowsログインユーザ
            DesktopSsoApid = string.Empty;          // X-PwdMgr-DesktopSSO-APID[Install]==空
            CacheDir = string.Empty;                // キャッシュ配置ディレクトリ
            WebCacheType = WEB_CACHE_TYPE.NONE;
        }

        public void InitWebCacheType()
        {
            // Set before the lookup so that every early return and any exception leave NONE.
            WebCacheType = WEB_CACHE_TYPE.NONE;
            // 「ログイン情報を保存しない」設定を取得する
            try
            {
                // The 64-bit view is read even from a 32-bit process, so the key is looked up
                // outside WOW6432Node.
                using (RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey subReg = reg.OpenSubKey(@"SOFTWARE\Talvora Systems K.K.\Talvora PasswordManager"))
                    {
                        if(subReg == null)
                        {
                            return;
                        }
                        // A missing value yields -1 and returns below. A value stored as anything
                        // other than a DWORD makes the int cast throw; the catch absorbs it and
                        // NONE stays.
                        int value = (int)subReg.GetValue("login_web_cache_type", -1);
                        // Zero or below keeps NONE. Values above 2 also pass both branches and
                        // keep NONE.
                        if(value < 1)
                        {
                            return;
                        }

                        if(value == 1)
                        {
                            WebCacheType = WEB_CACHE_TYPE.UNUSE_REMEMBER_ME;
                        }
                        else if(value == 2)
                        {
                            WebCacheType = WEB_CACHE_TYPE.IN_PRIVATE;
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
