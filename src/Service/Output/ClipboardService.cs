using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ezCapture.Service.Output
{
    /// <summary>
    /// 캡처 이미지를 클립보드에 복사한다.
    /// </summary>
    public class ClipboardService
    {
        /// <summary>
        /// The bitmap format drops transparency, so with isPng the image is also put on the
        /// clipboard as "PNG" data, which keeps the transparent corners of circle and round
        /// captures and of rounded borders for programs that read it.
        /// </summary>
        public void CopyClipboardImage(BitmapSource img, bool isPng)
        {
            var data = new DataObject();
            data.SetImage(img);

            if (isPng)
            {
                var pngStream = new MemoryStream();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(img));
                encoder.Save(pngStream);
                data.SetData("PNG", pngStream);
            }

            // copy: true flushes the data to the clipboard now, so it stays after the program exits.
            Clipboard.SetDataObject(data, true);
        }
    }
}
