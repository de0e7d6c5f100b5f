/*
 * Draws a highlight frame around either a window, given by its handle, or an explicit rectangle.
 * It remembers which one it drew last so Redraw can repeat it.
 */
using System;
using System.Drawing;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    internal class DrawWindow
    {
        IntPtr _prevTarget;

        Rectangle _prevRectangle;

        Rectangle GetRectangle(IntPtr hWnd)
        {
            NativesUser32.RECT rECT;
            NativesUser32.GetWindowRect(hWnd, out rECT);
            Rectangle rectangle = Rectangle.FromLTRB(rECT.Left, rECT.Top, rECT.Right, rECT.Bottom);
            return rectangle;
        }

        public void Draw(IntPtr hTarget)
        {
            // Handle mode and rectangle mode exclude each other: this overload clears the
            // rectangle, and Draw(Rectangle) clears the handle.
            _prevRectangle = Rectangle.Empty;
            // A new target clears the old frame. A zero handle only clears and draws nothing.
            if (_prevTarget != hTarget)
            {
                Refresh();
            }

            _prevTarget = hTarget;

            if (hTarget == IntPtr.Zero)
            {
                return;
            }

            var rectangle = GetRectangle(hTarget);
            Natives.DrawRectangle(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
        }
        public void Draw(int left, int top, int right, int bottom)
        {
            var rectangle = Rectangle.FromLTRB(left, top, right, bottom);
            Draw(rectangle);
        }

        public void Draw(Rectangle rectangle)
        {
            _prevTarget = IntPtr.Zero;
            Natives.DrawRectangle(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            _prevRectangle = rectangle;
        }

        public void Redraw()
        {
            // Redraw prefers the stored handle and re-reads that window's current bounds.
            // Otherwise it repeats the stored rectangle, and with neither stored it does nothing.
            if (_prevTarget != IntPtr.Zero)
            {
                Draw(_prevTarget);
            }
            else
            {
                if (_prevRectangle != Rectangle.Empty)
                    Draw(_prevRectangle);
            }
        }

        public void Refresh()
        {
            Natives.ClearRectangles();
        }
    }
}
