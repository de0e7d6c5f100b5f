/*
 * Brings an already running copy of a named program to the front. It scans every process and picks
 * the first one that has a matching name and is not this process. It then restores and activates
 * that process's last active popup or main window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PwdMgrWebview2
{
    class ActivatePrevProc
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetLastActivePopup(IntPtr hWnd);

        private const int SW_RESTORE = 9;

        public static bool ActivatePreviousProcess(string proc_name)
        {
            Process current_proc = Process.GetCurrentProcess();

            Process[] processes = Process.GetProcesses();

            foreach (Process proc in processes)
            {
                try
                {
                    if (current_proc.Id != proc.Id && proc.ProcessName == proc_name)
                    {
                        // GetLastActivePopup returns the owned popup that was used last, such as
                        // an open dialog, so focus lands there rather than on the window behind
                        // it.
                        IntPtr hHwnd = GetLastActivePopup(proc.MainWindowHandle);
                        if (IsIconic(hHwnd))
                        {
                            ShowWindow(hHwnd, SW_RESTORE);
                        }
                        SetForegroundWindow(hHwnd);
                        // The method returns on the first match. An exception for one process is
                        // swallowed by the empty catch, and the loop goes on to the next process.
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
