/*
 * Draws a frame around whatever the native lookup finds under a screen point, for the lookup kind
 * in Type, and clears old frames only when needed.
 */
using System.Drawing;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    internal class DrawPanel
    {
        public int Type { get; set; }
        public DrawPanel(int type)
        {
            Type = type;
        }

        bool previousDraw = false;
        Rectangle previousRect = new Rectangle();


        public void Draw(int x, int y)
        {
            int l = 0, t = 0, r = 0, b = 0;
            string value;

            // If nothing is found, the earlier frame is cleared once; if the same rectangle is
            // found on each call, it is redrawn without clearing, which avoids flicker.
            if (!Natives.GetInfoFromPoint(Type, x, y, ref l, ref t, ref r, ref b, out value))
            {
                if (previousDraw)
                {
                    Refresh();
                }
                previousDraw = false;
                return;
            }

            var rect = Rectangle.FromLTRB(l, t, r, b);
            if (rect != previousRect)
            {
                Refresh();
            }
            previousRect = rect;
            previousDraw = true;

            Natives.DrawRectangle(l, t, r, b);
        }

        public void Refresh()
        {
            Natives.ClearRectangles();
        }
    }
}
