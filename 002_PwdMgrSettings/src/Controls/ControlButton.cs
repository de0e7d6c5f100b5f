/*
 * Mirrors CircleButton as a separate Button subclass. It holds the same Uri and hover and pressed
 * brushes, with its own registrations and its own default style key. Because the two types
 * register their properties separately, a style written for one does not apply to the other.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace PwdMgrSettings.Controls
{
    public class ControlButton : System.Windows.Controls.Button
    {
        public static DependencyProperty SourceProperty;
        public static DependencyProperty MouseOverColorProperty;
        public static DependencyProperty PressedColorProperty;

        static ControlButton()
        {
            SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(ControlButton));
            // Registered without a property-changed callback, so a new brush only shows where a
            // template binds to it. The Transparent default is one shared brush instance.
            MouseOverColorProperty = DependencyProperty.Register("MouseOverColor", typeof(System.Windows.Media.Brush), typeof(ControlButton), new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent)));
            PressedColorProperty = DependencyProperty.Register("PressedColor", typeof(System.Windows.Media.Brush), typeof(ControlButton), new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent)));
            // Makes WPF look up a style keyed by typeof(ControlButton) rather than Button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlButton), new FrameworkPropertyMetadata(typeof(ControlButton)));
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public System.Windows.Media.Brush MouseOverColor
        {
            get { return (System.Windows.Media.Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        public System.Windows.Media.Brush PressedColor
        {
            get { return (System.Windows.Media.Brush)GetValue(PressedColorProperty); }
            set { SetValue(PressedColorProperty, value); }
        }

    }
}
