using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PwdMgrSettings.Themes
{
    /// <summary>
    /// Gives a borderless window a drop shadow: the window turns transparent and its content,
    /// inset by half of SHADOW_THICKNESS on each side, casts the shadow into that margin.
    /// </summary>
    public class ShadowFrame
    {
        public const int SHADOW_THICKNESS = 16;

        public ShadowFrame(Window window)
        {
            window.WindowStyle = WindowStyle.None;
            window.AllowsTransparency = true;
            window.Background = Brushes.Transparent;
            if (window.Content is FrameworkElement content)
            {
                content.Margin = new Thickness(SHADOW_THICKNESS / 2);
                // The window itself is now see-through: a root panel without a colour of its own
                // takes the window colour, so the dialog keeps its backdrop and takes clicks.
                if (content is System.Windows.Controls.Panel panel && !(panel.Background is SolidColorBrush { Color.A: > 0 }))
                {
                    panel.Background = SystemColors.WindowBrush;
                }
                content.Effect = new DropShadowEffect { BlurRadius = SHADOW_THICKNESS / 2, ShadowDepth = 0, Opacity = 0.4 };
            }
        }
    }
}
