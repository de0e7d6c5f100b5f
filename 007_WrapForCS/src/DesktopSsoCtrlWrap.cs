using System.Runtime.InteropServices;
using DesktopSsoLib;

namespace WrapForCS
{
    public class DesktopSsoCtrlWrap
    {
        /// <summary>
        /// Each method here forwards one static query and has a one-byte boolean return, which
        /// native callers must read as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsDesktopSsoInstalled()
        {
            return DesktopSsoCtrl.IsDesktopSsoInstalled();
        }

        /// <summary>
        /// A true result means the authenticator is not registered for all users, so callers must
        /// not invert this.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool AuthenticatorIsNotRegisteredForAllUsers()
        {
            return DesktopSsoCtrl.AuthenticatorIsNotRegisteredForAllUsers();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DontDisplayLastUserName()
        {
            // Reports only the setting and does not change any state.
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
    }
}
