/*
 * Adds two dependency properties to a standard Button: Source, a Uri, and IsSelected, a flag. The
 * static constructor registers both and points the default style key at this type. That lets a
 * theme style written for MainMenuButton replace the plain Button look.
 */
using System.Windows.Controls;

namespace PwdMgrSettings.Controls
{
    public class MainMenuButton : Button
    {
        public static System.Windows.DependencyProperty SourceProperty;
        public static System.Windows.DependencyProperty IsSelectedProperty;

        static MainMenuButton()
        {
            SourceProperty = System.Windows.DependencyProperty.Register(nameof(Source), typeof(System.Uri), typeof(MainMenuButton));
            IsSelectedProperty = System.Windows.DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(MainMenuButton));

            // Without this override the control would keep using the plain Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MainMenuButton),
                new System.Windows.FrameworkPropertyMetadata(typeof(MainMenuButton)));
        }

        public System.Uri Source
        {
            get => (System.Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }
}
