// Stands in for MaterialDesignThemes.Wpf.ComboBoxPopup: a Popup whose RelativeHorizontalOffset
// shifts it sideways against its combo box.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MaterialDesignThemes.Wpf
{
    public class ComboBoxPopup : Popup
    {
        public static readonly DependencyProperty RelativeHorizontalOffsetProperty = DependencyProperty.Register(
            nameof(RelativeHorizontalOffset), typeof(double), typeof(ComboBoxPopup),
            new PropertyMetadata(0.0, (d, e) => ((Popup)d).HorizontalOffset = (double)e.NewValue));

        public double RelativeHorizontalOffset
        {
            get => (double)GetValue(RelativeHorizontalOffsetProperty);
            set => SetValue(RelativeHorizontalOffsetProperty, value);
        }
    }
}
