/*
 * Declares the ANSI SystemParametersInfo entry point from User32, the action codes to read and set
 * ClickLock and its delay, and integer TRUE and FALSE values to pass as arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace PwdMgrSettings.Pages.SsoWeb
{
    //Win32 API呼び出しを行うクラス
    class Win32Native
    {
        public static uint SPI_GETMOUSECLICKLOCK { get; } = 0x101E;
        public static uint SPI_SETMOUSECLICKLOCK { get; } = 0x101F;
        public static uint SPI_GETMOUSECLICKLOCKTIME { get; } = 0x2008;
        public static uint SPI_SETMOUSECLICKLOCKTIME { get; } = 0x2009;

        public static int FALSE { get; } = 0;
        public static int TRUE { get; } = 1;

        /// <summary>
        /// Returns false when the call fails; pvParam points to the buffer that the given action
        /// reads or writes.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SystemParametersInfoA")]
        public static extern bool SystemParametersInfoA(
            uint uiAction,
            uint uiParam,
            IntPtr pvParam,
            uint fWinIni);

    }

}
