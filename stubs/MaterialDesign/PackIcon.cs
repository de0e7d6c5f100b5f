// Stands in for MaterialDesignThemes.Wpf.PackIcon: draws the icon named by Kind (only the kinds
// 002 uses, with shapes of our own) in the Foreground brush.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// There are only three kinds here, drawn with shapes of this code's own. The library's enum
    /// has thousands of icons, each with its own path data.
    /// </summary>
    public enum PackIconKind
    {
        Pencil,
        Delete,
        ContentCopy,
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(PackIconKind.Pencil, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        // Outlines on a 24 x 24 grid.
        private static readonly Geometry PencilData = Frozen("M3,17 L3,21 L7,21 L18,10 L14,6 Z M15,5 L19,9 L21,7 L17,3 Z");
        private static readonly Geometry DeleteData = Frozen("M6,7 L18,7 L17,21 L7,21 Z M5,4 L9,4 L10,3 L14,3 L15,4 L19,4 L19,6 L5,6 Z");
        private static readonly Geometry CopyData = Frozen("M8,7 L20,7 L20,22 L8,22 Z M10,9 L10,20 L18,20 L18,9 Z M4,2 L16,2 L16,5 L6,5 L6,18 L4,18 Z");

        private static Geometry Frozen(string data)
        {
            Geometry geometry = Geometry.Parse(data);
            geometry.Freeze();
            return geometry;
        }

        public PackIcon()
        {
            Width = 16;
            Height = 16;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Geometry data = Kind switch
            {
                PackIconKind.Delete => DeleteData,
                PackIconKind.ContentCopy => CopyData,
                _ => PencilData,
            };
            drawingContext.PushTransform(new ScaleTransform(ActualWidth / 24.0, ActualHeight / 24.0));
            drawingContext.DrawGeometry(Foreground ?? Brushes.Black, null, data);
            drawingContext.Pop();
        }
    }
}
