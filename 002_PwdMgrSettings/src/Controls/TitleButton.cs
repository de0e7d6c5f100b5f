/*
 * Defines a Button subclass for title bar buttons that adds an image Source Uri and brushes for
 * the hover and pressed states as dependency properties. Its look comes from a default style keyed
 * on the TitleButton type, which the static constructor sets up along with the property
 * registrations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PwdMgrSettings.Controls
{
    /// <summary>
    ///  タイトルバーボタン用コントロール
    /// </summary>
    public class TitleButton : Button
    {
        public static DependencyProperty SourceProperty;
        public static DependencyProperty MouseOverColorProperty;
        public static DependencyProperty PressedColorProperty;
        static TitleButton() {
            // Source has no default and starts as null. Each brush defaults to a transparent
            // SolidColorBrush, one instance per property, shared by every button that does not set
            // its own.
            SourceProperty = DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(TitleButton));
            MouseOverColorProperty = DependencyProperty.Register(nameof(MouseOverColor), typeof(Brush), typeof(TitleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
            PressedColorProperty = DependencyProperty.Register(nameof(PressedColor), typeof(Brush), typeof(TitleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
            // Overriding DefaultStyleKey makes WPF look up a style keyed by typeof(TitleButton)
            // instead of using the inherited Button style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleButton), new FrameworkPropertyMetadata(typeof(TitleButton)));
        }
        public Uri Source {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        public Brush MouseOverColor {
            get => (Brush)GetValue(MouseOverColorProperty);
            set => SetValue(MouseOverColorProperty, value);
        }
        public Brush PressedColor {
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }
    }
}
