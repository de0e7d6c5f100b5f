/*
 * Shows WPF message boxes centered over their owner window. Show makes sure the owner has a native
 * handle, and SetHook records that owner in static fields and installs a CBT hook on the calling
 * thread. When the box is first activated, CBTProc moves it to the owner's center and removes the
 * hook, so each hook serves exactly one box. Because the owner and hook handles are static, only
 * one such box can be pending at a time.
 */
using System;
using WIN = System.Windows;
using WINIP = System.Windows.Interop;

namespace PwdMgrBA
{
    class BAMessageBox
    {
        private static nint hHook;
        private static nint hOwner;
        // Kept in a field so the delegate lives as long as the native hook that calls it.
        private static readonly WinAPI.HOOKPROC hookProc = new WinAPI.HOOKPROC(CBTProc);

        private static nint CBTProc(int nCode, nint wParam, nint lParam)
        {
            // HCBT_ACTIVATE arrives with wParam holding the window about to be activated, which is
            // the message box created on this thread.
            if (nCode == WinAPI.HCBT_ACTIVATE)
            {
                WinAPI.GetWindowRect(hOwner, out WinAPI.RECT rcOwner);
                WinAPI.GetWindowRect(wParam, out var rcMsg);

                // Example: an owner with Left 100 and Width 800 and a box of Width 300 give x =
                // 100 + (800 - 300) / 2 = 350. A box wider than its owner gets a negative offset
                // and starts to the left of the owner.
                int x = rcOwner.Left + (rcOwner.Width - rcMsg.Width) / 2;
                int y = rcOwner.Top + (rcOwner.Height - rcMsg.Height) / 2;

                WinAPI.SetWindowPos(wParam, 0, x, y, 0, 0, WinAPI.SWP_NOZORDER | WinAPI.SWP_NOSIZE | WinAPI.SWP_NOOWNERZORDER);
                // Unhooking on the first activation keeps later windows on this thread from being
                // moved.
                WinAPI.UnhookWindowsHookEx(hHook);
                hHook = System.IntPtr.Zero;
            }

            return WinAPI.CallNextHookEx(hHook, nCode, wParam, lParam);
        }

        private static void SetHook(nint owner)
        {
            hOwner = owner;
            // The owner's module instance and the current thread id limit the CBT hook to windows
            // created by this thread.
            var module = WinAPI.GetWindowLong(owner, WinAPI.GWLP_HINSTANCE);
            var tid = WinAPI.GetCurrentThreadId();
            hHook = WinAPI.SetWindowsHookEx(WinAPI.WH_CBT, hookProc, module, tid);
        }

        public static WIN.MessageBoxResult Show(WIN.Window window, string message, string title, WIN.MessageBoxButton button, WIN.MessageBoxImage icon)
        {
            // EnsureHandle creates the native window if it does not exist yet, so a window that
            // has not been shown can still own the box.
            var hwnd = new WINIP.WindowInteropHelper(window).EnsureHandle();
            if (hwnd == IntPtr.Zero)
            {
                return WIN.MessageBox.Show(message, title, button, icon);
            }
            else
            {
                SetHook(hwnd);
                return WIN.MessageBox.Show(window, message, title, button, icon);
            }
        }
    }
}
