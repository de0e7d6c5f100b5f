/*
 * Exposes the DesktopSsoLib control calls as static methods whose bool results are marshalled as
 * one byte. Each method passes its arguments straight to DesktopSsoCtrl and returns that call's
 * result unchanged, adding no checks or error handling of its own.
 */
using System.Runtime.InteropServices;
using System.Text;
using DesktopSsoLib;

namespace WrapForCS
{
    public class DesktopSsoCtrlWrap
    {
        /// <summary>
        /// U1 makes the bool a single byte for unmanaged callers, instead of the default four-byte
        /// Win32 BOOL; every method here keeps it so the native side reads all results the same
        /// way.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsDesktopSsoInstalled()
        {
            return DesktopSsoCtrl.IsDesktopSsoInstalled();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool AuthenticatorIsNotRegisteredForAllUsers()
        {
            return DesktopSsoCtrl.AuthenticatorIsNotRegisteredForAllUsers();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DontDisplayLastUserName()
        {
            return DesktopSsoCtrl.DontDisplayLastUserName();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsEnableQRLoginSetting()
        {
            return DesktopSsoCtrl.IsEnableQRLoginSetting();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsEnableUserTempPasswordSetting()
        {
            return DesktopSsoCtrl.IsEnableUserTempPasswordSetting();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsEnableDeactivationCodeSetting()
        {
            return DesktopSsoCtrl.IsEnableDeactivationCodeSetting();
        }

        /// <summary>
        /// The caller owns and supplies the StringBuilder; it is passed through as is, so any text
        /// DesktopSsoCtrl writes into it reaches the caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetLastLoginUser(string winUserId, StringBuilder resJson)
        {
            return DesktopSsoCtrl.GetLastLoginUser(winUserId, resJson);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsActiveTempPassword(string userid)
        {
            return DesktopSsoCtrl.IsActiveTempPassword(userid);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetAuthenticatorInfo(string userid, StringBuilder resJson)
        {
            return DesktopSsoCtrl.GetAuthenticatorInfo(userid, resJson);
        }

        /// <summary>
        /// The wrapper neither parses nor validates reqJson, so any handling of malformed input
        /// happens inside DesktopSsoCtrl.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsValidCtrlCode(string reqJson, StringBuilder resJson)
        {
            return DesktopSsoCtrl.IsValidCtrlCode(reqJson, resJson);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetDesktopSsoOfflineCache(string userInfo, StringBuilder resJson)
        {
            return DesktopSsoCtrl.GetDesktopSsoOfflineCache(userInfo, resJson);
        }

        /// <summary>
        /// Exceptions thrown by DesktopSsoCtrl are not caught here, unlike in DataCtrlWrap, so they
        /// propagate to whoever called this wrapper.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ClearOfflineCache(string userInfo)
        {
            return DesktopSsoCtrl.ClearOfflineCache(userInfo);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DesktopSsoAuthentication(string reqJson, StringBuilder resJson)
        {
            return DesktopSsoCtrl.DesktopSsoAuthentication(reqJson, resJson);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetTempPassword(string reqJson)
        {
            return DesktopSsoCtrl.SetTempPassword(reqJson);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetDeactivationCode(string reqJson)
        {
            return DesktopSsoCtrl.SetDeactivationCode(reqJson);
        }

        /// <summary>
        /// No input is passed; domain is only an output buffer handed to DesktopSsoCtrl.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetDefaultLoginDomain(StringBuilder domain)
        {
            return DesktopSsoCtrl.GetDefaultLoginDomain(domain);
        }
    }
}
