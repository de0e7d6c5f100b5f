// Stand-in for ZXing.Windows.Compatibility.BarcodeWriter of the ZXing.Net bindings package (not
// served): the members QRAuthPage uses. ZXing.Net's BarcodeWriterPixelData encodes and renders the
// code as BGRA pixels, which become a WPF bitmap here.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZXing.Windows.Compatibility
{
    public class BarcodeWriter : BarcodeWriterPixelData
    {
        /// <summary>
        /// Encodes the contents with the current Format and Options and returns the image.
        /// </summary>
        public WriteableBitmap WriteAsWriteableBitmap(string contents)
        {
            var pixelData = Write(contents);
            var bitmap = new WriteableBitmap(pixelData.Width, pixelData.Height, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, pixelData.Width, pixelData.Height), pixelData.Pixels, pixelData.Width * 4, 0);
            return bitmap;
        }
    }
}
