/*
 * Opens a web page in the default browser through the Win32 ShellExecute call, allowing only http
 * and https URLs and swallowing every error after tracing it.
 */
using System;
using PwdMgrCsCore.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PwdMgrSettings.Data
{
    class ProcessCtrl
    {
        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(
            IntPtr hwnd,
            string? lpOperation,
            string lpFile,
            string? lpParameters,
            string? lpDirectory,
            ShowCommands nShowCmd);

        /// <summary>
        /// ブラウザでWebサイトを起動する
        /// </summary>
        /// <param name="url">起動するURL</param>
        public static void OpenWebSite(string url)
        {
            // Null or empty input is ignored without logging.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // バリデーション
                Trace.WriteLine(url, "Open URL");
                // Throws for malformed or relative URLs; the catch below turns that into a silent
                // no-op.
                Uri uri = new Uri(url);
                if (string.Compare(uri.Scheme, "https", true) == 0 || string.Compare(uri.Scheme, "http", true) == 0)
                {
                    // NOTE: UWPプロセスから表示できない問題を回避するためにShellExecuteを利用する。
                    ShellExecute(IntPtr.Zero, "open", uri.ToString(), null, null, ShowCommands.SW_SHOW);
                }
                else
                {
                    // Other schemes, such as file or mailto, end up in the catch, so nothing is
                    // launched.
                    throw new Exception("Unsupported scheme");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                //無処理でOK
            }
        }

        /// <summary>
        /// Mirrors the Win32 show-window values; names that share a number, like SW_NORMAL and
        /// SW_SHOWNORMAL, are aliases.
        /// </summary>
        private enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }
    }
}
