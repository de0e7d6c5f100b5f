/*
 * Switches the mouse ClickLock feature on with a zero lock time and later puts back the user's
 * earlier settings. Set reads the current lock time and on/off state into static fields, then
 * writes the new values. Reset writes those saved fields back. Calls are meant to come in pairs,
 * Set then Reset, because the fields are shared by the whole process.
 */
using System.Runtime.InteropServices;

namespace PwdMgrSettings.Pages.SsoWeb
{
    public class ClickLock
    {
        private static int DEFAULT_STATUS { get; } = Win32Native.FALSE;
        private static uint DEFAULT_LOCK_TIME { get; } = 1200;

        /// <summary>
        /// These fields hold the values Set read, for Reset to restore; if Reset runs before any
        /// Set, it writes the defaults above instead.
        /// </summary>
        private static int click_lock_status = DEFAULT_STATUS;
        private static uint click_lock_time = DEFAULT_LOCK_TIME;

        public static void Set()
        {
            // A 4-byte buffer holds each 32-bit value returned by the two GET queries; it is
            // reused for both queries and freed before the SET calls, which pass their values
            // directly.
            nint minfo = Marshal.AllocCoTaskMem(4);

            // get current status
            _ = Win32Native.SystemParametersInfoA(Win32Native.SPI_GETMOUSECLICKLOCKTIME, 0, minfo, 0);
            click_lock_time = (uint)Marshal.ReadInt32(minfo);
            _ = Win32Native.SystemParametersInfoA(Win32Native.SPI_GETMOUSECLICKLOCK, 0, minfo, 0);
            click_lock_status = Marshal.ReadInt32(minfo);
            Marshal.FreeCoTaskMem(minfo);

            // 実施
            nint infoParam1 = new(0);
            // The value itself, not a pointer, goes in the pvParam slot: a lock time of 0 here,
            // then TRUE to enable ClickLock.
            _ = Win32Native.SystemParametersInfoA(Win32Native.SPI_SETMOUSECLICKLOCKTIME, 0, infoParam1, 0);
            nint infoParam2 = new(Win32Native.TRUE);
            _ = Win32Native.SystemParametersInfoA(Win32Native.SPI_SETMOUSECLICKLOCK, 0, infoParam2, 0);
        }

        public static void Reset()
        {
            nint minfo = new(click_lock_time);
            _ = Win32Native.SystemParametersInfoA(Win32Native.SPI_SETMOUSECLICKLOCKTIME, 0, minfo, 0);
            nint minfo2 = new(click_lock_status);
            _ = Win32Native.SystemParametersInfoA(Win32Native.SPI_SETMOUSECLICKLOCK, 0, minfo2, 0);
        }
    }
}
