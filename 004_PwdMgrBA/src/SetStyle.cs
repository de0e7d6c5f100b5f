using System.Windows;
using System.Windows.Controls;

namespace PwdMgrBA
{
    /// <summary>
    /// The common styles that each page and window merges into its resources.
    /// </summary>
    public static class SetStyle
    {
        public static ResourceDictionary SetStyles()
        {
            var styles = new ResourceDictionary();

            var button = new Style(typeof(Button));
            button.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 80.0));
            button.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(4)));
            styles[typeof(Button)] = button;

            var text = new Style(typeof(TextBlock));
            text.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(4)));
            styles[typeof(TextBlock)] = text;
            return styles;
        }
    }
}
