/*
 * Defines a WPF Button subclass that takes its look from a theme style keyed to its own type, plus
 * three dependency properties a template can bind to: an image Uri and brushes for the hover and
 * pressed states.
 */
using System;

using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace PwdMgrAuthenticator.Controls
{
    public class CloseButton : Button
    {
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the style keyed by typeof(CloseButton) in
        /// the theme resources; without it the control would render with the plain Button style.
        /// </summary>
        static CloseButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CloseButton),
                new FrameworkPropertyMetadata(typeof(CloseButton))
            );
        }

        public static DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(Uri),
            typeof(CloseButton)
        );

        public Uri Source
        {
            get { return (Uri) GetValue(SourceProperty); } 
            set { SetValue(SourceProperty, value); } 
        }

        /// <summary>
        /// Both colour brushes default to a transparent SolidColorBrush, so a hover or pressed
        /// colour that is never set draws nothing over the button.
        /// </summary>
        public static DependencyProperty MouseOverColorProperty = DependencyProperty.Register(
            "MouseOverColor",
            typeof(Brush),
            typeof(CloseButton),
            new PropertyMetadata(new SolidColorBrush(Colors.Transparent))
        );

        public Brush MouseOverColor
        {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        public static DependencyProperty PressedColorProperty = DependencyProperty.Register(
            "PressedColor",
            typeof(Brush),
            typeof(CloseButton),
            new PropertyMetadata(new SolidColorBrush(Colors.Transparent))
        );

        public Brush PressedColor
        {
            get { return (Brush)GetValue(PressedColorProperty); }
            set { SetValue(PressedColorProperty, value); }
        }
    }
}
