/*
 * Declares the user32 and gdi32 functions, structs, constants and callback type used to find and
 * inspect windows, plus two managed helpers that read a window's text and class name. The
 * declarations cover taking the window under a screen point, walking up to its top-level root,
 * enumerating top-level and child windows, reading class, text, control ID, style bits and owning
 * process, and drawing a rectangle on a window's device context and repainting it afterwards.
 * Window handles are plain IntPtr values, so any handle may belong to a window that has since been
 * destroyed; IsWindow can check this.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// user32 declarations used by the window search and its inspection code.
    /// </summary>
    internal static class NativesUser32
    {
        /// <summary>
        /// Sequential layout matches the native POINT, which WindowFromPoint takes by value in
        /// screen coordinates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// GetWindowRect fills this in screen coordinates, with Right and Bottom just past the
        /// window, so Left 100 and Right 400 give a width of 300.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Returning false from the callback stops the enumeration early; true continues to the
        /// next window.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        public const uint GA_ROOT = 2;
        /// <summary>
        /// GetWindowLong with this index returns the style bits, and testing them against
        /// ES_PASSWORD tells whether an edit control masks its input.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int ES_PASSWORD = 0x0020;
        public const int WM_GETTEXT = 0x000D;
        public const int WM_GETTEXTLENGTH = 0x000E;
        /// <summary>
        /// These flags are combined with a bitwise OR for RedrawWindow: invalidate, erase the
        /// background, include child windows, repaint at once and include the frame.
        /// </summary>
        public const uint RDW_INVALIDATE = 0x0001, RDW_ERASE = 0x0004, RDW_ALLCHILDREN = 0x0080, RDW_UPDATENOW = 0x0100, RDW_FRAME = 0x0400;

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, StringBuilder lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int GetDlgCtrlID(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// The return value is the thread ID; the process ID comes back through the out parameter.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// Each device context taken here has to be handed back with ReleaseDC on the same window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RedrawWindow(IntPtr hWnd, ref RECT lprcUpdate, IntPtr hrgnUpdate, uint flags);

        /// <summary>
        /// crColor is a COLORREF laid out as 0x00BBGGRR; a pen made here stays allocated until
        /// DeleteObject, after it is no longer selected.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreatePen(int fnPenStyle, int nWidth, uint crColor);

        [DllImport("gdi32.dll")]
        public static extern IntPtr GetStockObject(int fnObject);

        /// <summary>
        /// Returns the object that was selected before, so it can be selected again to restore the
        /// device context.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Draws the outline with the selected pen and fills the inside with the selected brush.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "Rectangle")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GdiRectangle(IntPtr hdc, int left, int top, int right, int bottom);

        /// <summary>
        /// The window's text as WM_GETTEXT gives it, which for edit controls of other processes is
        /// the typed text (GetWindowText would not ask the other process).
        /// </summary>
        public static string GetText(IntPtr hWnd)
        {
            // SendMessage waits until the target window's thread handles the message; a length of
            // zero or less, as for an empty or vanished window, gives an empty string.
            int length = SendMessage(hWnd, WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero).ToInt32();
            if (length <= 0)
            {
                return string.Empty;
            }
            // The length leaves out the terminating null, so one more is reserved: a length of 5
            // gives a buffer of 6 and WM_GETTEXT copies at most 5 characters.
            var text = new StringBuilder(length + 1);
            SendMessage(hWnd, WM_GETTEXT, new IntPtr(text.Capacity), text);
            return text.ToString();
        }

        public static string GetClassName(IntPtr hWnd)
        {
            // Names longer than the buffer are cut to fit; a failed call leaves the builder empty,
            // so the result is an empty string.
            var name = new StringBuilder(256);
            GetClassName(hWnd, name, name.Capacity);
            return name.ToString();
        }
    }
}
