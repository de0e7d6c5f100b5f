// Stands in for MaterialDesignThemes.Wpf.HintAssist: the Hint attached property, drawn as a grey
// placeholder over an empty TextBox or PasswordBox.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The hint is drawn here as a grey, one-line, trimmed adorner over the empty box. In the
    /// library, the property draws nothing by itself: the MaterialDesign control styles show the
    /// hint, and they can float it above the text.
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null, OnHintChanged));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Control control)
            {
                return;
            }
            if (e.OldValue == null)
            {
                if (control is TextBox textBox)
                {
                    textBox.TextChanged += (s, a) => Refresh(control);
                }
                else if (control is PasswordBox passwordBox)
                {
                    passwordBox.PasswordChanged += (s, a) => Refresh(control);
                }
                control.Loaded += (s, a) => Refresh(control);
                control.IsVisibleChanged += (s, a) => Refresh(control);
            }
            Refresh(control);
        }

        private static bool IsEmpty(Control control)
        {
            // Any other control counts as never empty, so its hint never shows here, unlike the
            // library, whose ComboBox style shows one.
            return control switch
            {
                TextBox textBox => string.IsNullOrEmpty(textBox.Text),
                PasswordBox passwordBox => passwordBox.SecurePassword.Length == 0,
                _ => false,
            };
        }

        private static void Refresh(Control control)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(control);
            if (layer == null)
            {
                return;
            }
            foreach (Adorner adorner in layer.GetAdorners(control) ?? new Adorner[0])
            {
                if (adorner is HintAdorner)
                {
                    layer.Remove(adorner);
                }
            }
            object hint = GetHint(control);
            if (hint != null && control.IsVisible && IsEmpty(control))
            {
                layer.Add(new HintAdorner(control, hint.ToString()));
            }
        }

        private class HintAdorner : Adorner
        {
            private readonly string text;

            public HintAdorner(Control adorned, string text) : base(adorned)
            {
                this.text = text;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var control = (Control)AdornedElement;
                var formatted = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture,
                    control.FlowDirection, new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                    control.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(control).PixelsPerDip);
                formatted.MaxTextWidth = System.Math.Max(1, control.ActualWidth - control.Padding.Left - control.Padding.Right - 4);
                formatted.MaxLineCount = 1;
                formatted.Trimming = TextTrimming.CharacterEllipsis;
                drawingContext.DrawText(formatted, new Point(control.Padding.Left + 2, (control.ActualHeight - formatted.Height) / 2));
            }
        }
    }
}
