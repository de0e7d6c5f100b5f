using System.Runtime.InteropServices;

namespace WrapForCS
{
    public class OneGateCtrlWrap
    {
        /// <summary>
        /// When this result crosses a native boundary, it is marshalled as a one-byte boolean
        /// rather than a four-byte Win32 BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Logout()
        {
            return OneGateCtrl.OneGateCtrl.Logout();
        }

        /// <summary>
        /// The timeout is passed through unchanged, and req_online is also marshalled as one byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ForceAuth(
            uint timeout,
            [MarshalAs(UnmanagedType.U1)] bool req_online)
        {
            return OneGateCtrl.OneGateCtrl.ForceAuth(timeout, req_online);
        }
    }
}
