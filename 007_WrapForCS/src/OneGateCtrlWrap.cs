/*
 * Forwards each call unchanged to OneGateCtrl.OneGateCtrl and returns its result as a one-byte
 * bool. StringBuilders supplied by the caller are passed straight through for any text output.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace WrapForCS
{
    public class OneGateCtrlWrap
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Logout()
        {
            return OneGateCtrl.OneGateCtrl.Logout();
        }

        /// <summary>
        /// The req_online argument is also marshalled as one byte, so a native caller must pass a
        /// single-byte bool; timeout is passed on unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ForceAuth(
            uint timeout,
            [MarshalAs(UnmanagedType.U1)] bool req_online)
        {
            return OneGateCtrl.OneGateCtrl.ForceAuth(timeout, req_online);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CreateWebAPIUserAgent(StringBuilder userAgent)
        {
            return OneGateCtrl.OneGateCtrl.CreateWebAPIUserAgent(userAgent);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetAuthenticatedUserInfo(StringBuilder userInfo)
        {
            return OneGateCtrl.OneGateCtrl.GetAuthenticatedUserInfo(userInfo);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetTenantHost(StringBuilder host)
        {
            return OneGateCtrl.OneGateCtrl.GetTenantHost(host);
        }

        /// <summary>
        /// Two output builders let the call return separate msg and reason texts; both belong to
        /// the caller, and this wrapper does not clear them first.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ChangeOneGatePassword(string param, StringBuilder msg, StringBuilder reason)
        {
            return OneGateCtrl.OneGateCtrl.ChangeOneGatePassword(param, msg, reason);
        }

        /// <summary>
        /// key and req are passed as given, and nothing here checks for null arguments; the caller
        /// receives two separate outputs in res and rsp.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool LoadOneGateUserData(string key, string req, StringBuilder res, StringBuilder rsp)
        {
            return OneGateCtrl.OneGateCtrl.LoadOneGateUserData(key, req, res, rsp);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool UpdateOneGateUserData(string key, string req, StringBuilder msg, StringBuilder rsp)
        {
            return OneGateCtrl.OneGateCtrl.UpdateOneGateUserData(key, req, msg, rsp);
        }
    }
}
