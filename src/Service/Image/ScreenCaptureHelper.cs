using System.Drawing;
using System.Windows.Media.Imaging;

namespace ezCapture.Service.Image
{
    /// <summary>
    /// Copies a screen rectangle, given in screen pixels, into an image.
    /// </summary>
    public static class ScreenCaptureHelper
    {
        /// <summary>
        /// The caller owns and disposes the returned bitmap.
        /// </summary>
        public static Bitmap CaptureToBitmap(int width, int height, int left, int top)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(left, top, 0, 0, bitmap.Size);
            }
            return bitmap;
        }

        public static BitmapSource? CaptureToBitmapSource(int width, int height, int left, int top)
        {
            using var bitmap = CaptureToBitmap(width, height, left, top);
            return ImageConversionHelper.ConvertBitmapToBitmapSource(bitmap);
        }
    }
}
