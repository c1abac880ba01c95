using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ezCapture.Service.Image
{
    /// <summary>
    /// 캡처 이미지의 모서리를 둥글게 자르고 테두리를 그린다.
    /// </summary>
    public class ImageBorderService
    {
        /// <summary>
        /// Clips the image to a rectangle with the given corner radius and draws the border along
        /// that outline. Each radius is capped at half of its side, so the largest radius gives
        /// the ellipse that fits the image. The result has the pixel size of the image at 96 dpi.
        /// </summary>
        public BitmapSource AddRoundedBorderToImage(BitmapSource img, double borderThickness, double cornerRadius, SolidColorBrush borderColor)
        {
            int width = img.PixelWidth;
            int height = img.PixelHeight;
            var rect = new Rect(0, 0, width, height);
            var outline = new RectangleGeometry(rect, Math.Min(cornerRadius, width / 2.0), Math.Min(cornerRadius, height / 2.0));

            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.PushClip(outline);
                dc.DrawImage(img, rect);
                if (borderThickness > 0)
                {
                    // The pen is centred on the outline and its outer half is clipped away, so
                    // twice the thickness leaves a border of exactly that thickness inside.
                    dc.DrawGeometry(null, new Pen(borderColor, borderThickness * 2), outline);
                }
                dc.Pop();
            }

            var result = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            result.Render(visual);
            result.Freeze();
            return result;
        }
    }
}
