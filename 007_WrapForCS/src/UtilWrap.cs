/*
 * Brings a given window to the foreground by temporarily joining its thread's input to the thread
 * of the current foreground window. It calls the user32 functions directly through P/Invoke.
 */
using System;
using System.Runtime.InteropServices;

namespace WrapForCS
{
    public class UtilWrap
    {
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void FocusWindow(IntPtr targetWindowHandle)
        {
            // All errors are swallowed and nothing is returned, so callers cannot tell whether
            // focus moved.
            try
            {
                uint pid;
                uint thisWindowThreadId = GetWindowThreadProcessId(targetWindowHandle, out pid);

                // アクティブなウインドウ → 起動しているプロセス
                uint activeWindowThreadId = GetWindowThreadProcessId(GetForegroundWindow(), out pid);

                SetForegroundWindow(targetWindowHandle);

                bool isAttach = false;
                // Attaching is skipped when both windows share a thread, since there is nothing to
                // join; isAttach then stays false and no detach runs.
                if (thisWindowThreadId != activeWindowThreadId)
                {
                    isAttach = AttachThreadInput(thisWindowThreadId, activeWindowThreadId, true);
                }
                BringWindowToTop(targetWindowHandle);

                if (isAttach)
                {
                    // Detaching only after a successful attach keeps the two threads from staying
                    // joined.
                    AttachThreadInput(thisWindowThreadId, activeWindowThreadId, false);
                }
            }
            catch
            {
            }
        }
    }
}
