/*
 * Keeps the process-wide startup settings: command-line values for the Windows user and instance,
 * sign-in options, policy flags read through the native wrapper, and the last signed-in user.
 * GetInstance hands out one shared Instance. Init fills it from the arguments and the wrapper and
 * reports whether the program may continue. GetOneGateLoginMethod later picks the sign-in method
 * from the stored value, an explicit request and the user's temporary-password state.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PwdMgrCsCore.Data;
using WrapForCS;
using static PwdMgrAuthenticator.Data.SettingsCtrl.Instance;

using PwdMgrAuthenticator.Properties;

namespace PwdMgrAuthenticator.Data
{
    static public class SettingsCtrl
    {
        /// <summary>
        /// Creates the Instance on the first call and returns the same object afterwards, so all
        /// callers share one set of settings.
        /// </summary>
        static public Instance GetInstance()
        {
            if( instance_ == null)
            {
                instance_ = new Instance();
            }
            return instance_;
        }

        private static Instance instance_ = null;

        public class Instance
        {
            public string InstanceId { get; set; }
            public string WinUserSid { get; set; }
            public string WinUserId { get; set; }
            public string LastLoggedinOneGateUserId { get; set; }
            public bool EnableWinLogin { get; set; }
            public string OneGateLoginMethod { get; set; }
            public AUTO_WIN_LOGIN_TYPE AutoWinLogin { get; set; }

            public bool EnableQRLogin { get; set; }
            public bool EnableTempPassword { get; set; }
            public bool EnableDeactiveCode { get; set; }

            /// <summary>
            /// Clear runs last and resets AutoWinLogin to FUZZY_MATCH. EnableQRLogin keeps the true
            /// set here because Clear does not touch the three Enable flags for QR, temporary
            /// password and deactivation code.
            /// </summary>
            public Instance()
            {
                EnableQRLogin = true;
                AutoWinLogin = AUTO_WIN_LOGIN_TYPE.FUZZY_MATCH;
                Clear();
            }

            /// <summary>
            /// Returns false for null arguments or, outside debug mode, when no instance id was
            /// given. Init does not call Clear, so fields set earlier stay unless an argument
            /// overrides them, and a repeated option takes its last value.
            /// </summary>
            public bool Init(string[] args)
            {
                if (args == null)
                {
                    return false;
                }

                foreach (var arg in args)
                {
                    if (string.IsNullOrEmpty(arg) == false)
                    {
                        Trace.WriteLine(arg);
                        if (arg.StartsWith("--win-user-id="))
                        {
                            try
                            {
                                // The value is Base64 of the UTF-8 user name; invalid Base64
                                // leaves WinUserId empty rather than failing Init.
                                var base64Value = arg.Substring(arg.IndexOf("=") + 1);

                                WinUserId = Encoding.UTF8.GetString(Convert.FromBase64String(base64Value));
                            }
                            catch
                            {
                                WinUserId = string.Empty;
                            }
                        }
                        else if (arg.StartsWith("--win-user-sid="))
                        {
                            // Each value is everything after the first '=', which is the one
                            // ending the option name, so --instance-id=a=b yields a=b.
                            WinUserSid = arg.Substring(arg.IndexOf("=") + 1);
                        }
                        else if (arg.StartsWith("--instance-id="))
                        {
                            InstanceId = arg.Substring(arg.IndexOf("=") + 1);
                        }
                        else if (arg.Equals("--enable-win-login"))
                        {
                            EnableWinLogin = true;
                        }
                        else if (arg.StartsWith("--onegate-login-method="))
                        {
                            OneGateLoginMethod = arg.Substring(arg.IndexOf("=") + 1);
                        }
                        else if (arg.StartsWith("--auto-win-login="))
                        {
                            var value = arg.Substring(arg.IndexOf("=") + 1);

                            // Only "0" and "1" are recognised; any other value keeps the current
                            // setting, which is FUZZY_MATCH unless changed earlier.
                            if( value == "0")
                            {
                                AutoWinLogin = AUTO_WIN_LOGIN_TYPE.NONE;
                            }
                            else if (value == "1")
                            {
                                AutoWinLogin = AUTO_WIN_LOGIN_TYPE.EXACTLY_MATCH;
                            }
                        }
                    }
                }

                if (IsVvalid() == false)
                {
                    // With DebugDoNotCheckArguments set, a missing instance id is tolerated. The
                    // current Windows account supplies the user name and SID when no user id was
                    // passed, and a fresh Debug-prefixed GUID becomes the instance id.
                    if( DebugCtrl.DebugDoNotCheckArguments == false )
                    {
                        System.Diagnostics.Trace.WriteLine("Exit the application because the argument is invalid.");
                        return false;
                    }

                    System.Diagnostics.Trace.WriteLine("Started debug mode. no arguments.");

                    if( string.IsNullOrEmpty(WinUserId) == true)
                    {
                        WinUserId = WindowsIdentity.GetCurrent().Name;
                        WinUserSid = WindowsIdentity.GetCurrent().User.Value;
                    }

                    InstanceId = "Debug" + Guid.NewGuid().ToString();
                }

                // These wrapper settings overwrite the flags on every Init, including the
                // EnableQRLogin default from the constructor.
                EnableTempPassword = WrapForCS.DesktopSsoCtrlWrap.IsEnableUserTempPasswordSetting();
                EnableDeactiveCode = WrapForCS.DesktopSsoCtrlWrap.IsEnableDeactivationCodeSetting();
                EnableQRLogin = WrapForCS.DesktopSsoCtrlWrap.IsEnableQRLoginSetting();

                // When the last user name may be shown, it is read from the wrapper's JSON reply.
                // A failed call, a non-object reply or an exception leaves
                // LastLoggedinOneGateUserId as it was, and Init still returns true.
                if (WrapForCS.DesktopSsoCtrlWrap.DontDisplayLastUserName() == false)
                {
                    try
                    {
                        var sbResJson = new StringBuilder();

                        if (WrapForCS.DesktopSsoCtrlWrap.GetLastLoginUser(WinUserId, sbResJson) == false)
                        {
                            return true;
                        }

                        if (DebugCtrl.OutputDebugLog)
                        {
                            System.Diagnostics.Trace.WriteLine(sbResJson.ToString(), "Last login user");
                        }

                        var resObj = JObject.Parse(sbResJson.ToString());

                        if (resObj.Type != JTokenType.Object)
                        {
                            return true;
                        }

                        LastLoggedinOneGateUserId = JsonDataCtrl.GetString(resObj, "last_onegate_userid");
                    }
                    catch
                    {

                    }
                }
                else
                {
                    LastLoggedinOneGateUserId = string.Empty;

                    System.Diagnostics.Trace.WriteLine("DontDisplayLastUserName GPO is enabled");
                }
                return true;
            }

            /// <summary>
            /// Resets only the fields set from arguments; the Enable flags read from the wrapper
            /// are kept.
            /// </summary>
            public void Clear()
            {
                WinUserSid = string.Empty;
                WinUserId = string.Empty;
                InstanceId = string.Empty;
                LastLoggedinOneGateUserId = string.Empty;
                EnableWinLogin = false;
                OneGateLoginMethod = string.Empty;
                AutoWinLogin = AUTO_WIN_LOGIN_TYPE.FUZZY_MATCH;
            }

            public bool IsVvalid()
            {
                if (string.IsNullOrEmpty(InstanceId) == true)
                {
                    System.Diagnostics.Trace.WriteLine("InstanceId is empty");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// With no method requested, the stored OneGateLoginMethod is used, adjusted for
            /// temporary passwords. While one is active for the user, a stored "pwd" stays
            /// Password, a stored "default" in any case is returned as stored, and anything else,
            /// empty included, becomes Default. Without one, an empty stored method becomes
            /// DefaultWithoutPwd. For example, a stored "face" with an active temporary password
            /// gives "default".
            /// </summary>
            public string GetOneGateLoginMethod(string method, string onegate_userid)
            {
                if(string.IsNullOrEmpty(method) == true)
                {
                    System.Diagnostics.Trace.WriteLine(OneGateLoginMethod, "Use the registry login method.");

                    //If a temporary password is enabled, only the Password login method or the Default login method can be used.
                    if (WrapForCS.DesktopSsoCtrlWrap.IsActiveTempPassword(onegate_userid) == true )
                    {
                        System.Diagnostics.Trace.WriteLine(onegate_userid, "Temporary passwords is active.");

                        if (string.Compare(OneGateLoginMethod, OneGateLoginMethodType.Password, true) == 0)
                        {
                            return OneGateLoginMethodType.Password;
                        }

                        if (string.Compare(OneGateLoginMethod, OneGateLoginMethodType.Default, true) != 0)
                        {
                            return OneGateLoginMethodType.Default;
                        }
                    }
                    else if(string.IsNullOrEmpty(OneGateLoginMethod) == true )
                    {
                        return OneGateLoginMethodType.DefaultWithoutPwd;
                    }
                            
                    return OneGateLoginMethod;
                }
                else if(string.Compare(method, OneGateLoginMethodType.Password, true) == 0 )
                {
                    // An explicit "pwd" request, in any case, is returned as Password. Any other
                    // request becomes Default while a temporary password is active, and is
                    // returned unchanged otherwise.
                    System.Diagnostics.Trace.WriteLine("Use the temporary password login method.");
                    return OneGateLoginMethodType.Password;
                }
                else if (WrapForCS.DesktopSsoCtrlWrap.IsActiveTempPassword(onegate_userid) == true)
                {
                    System.Diagnostics.Trace.WriteLine(onegate_userid, "Temporary passwords is active.");
                    return OneGateLoginMethodType.Default;
                }

                return method;
            }

            public void DebugPrint()
            {
                Trace.WriteLine(WinUserId, " WinUserId");
                Trace.WriteLine(WinUserSid, " WinUserSid");
                Trace.WriteLine(InstanceId, " InstanceId");
                Trace.WriteLine(LastLoggedinOneGateUserId, " LastLoggedinOneGateUserId");
                Trace.WriteLine(EnableWinLogin, " EnableWinLogin");
                Trace.WriteLine(EnableQRLogin, " EnableQRLogin");
                Trace.WriteLine(OneGateLoginMethod, " OneGateLoginMethod");
                Trace.WriteLine(AutoWinLogin, " AutoWinLogin");
            }

            /// <summary>
            /// GetOneGateLoginMethod compares method names with these values ignoring case.
            /// </summary>
            public class OneGateLoginMethodType
            {
                static public string Default = "default";
                static public string Authenticator = "authenticator";
                static public string Password = "pwd";
                static public string Face = "face";
                static public string DefaultWithoutPwd = "defaultWithoutPwd";
            }

            /// <summary>
            /// The --auto-win-login values 0 and 1 select NONE and EXACTLY_MATCH; FUZZY_MATCH is
            /// the value Clear sets.
            /// </summary>
            public enum AUTO_WIN_LOGIN_TYPE
            {
                NONE,
                EXACTLY_MATCH,
                FUZZY_MATCH,

            }
        }
    }
}
