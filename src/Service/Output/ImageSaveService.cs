using System.IO;
using System.Windows.Media.Imaging;
using ezCapture.Enums;
using Microsoft.Win32;

namespace ezCapture.Service.Output
{
    /// <summary>
    /// 캡처 이미지를 설정된 형식(PNG/JPEG)으로 파일에 저장한다.
    /// </summary>
    public class ImageSaveService
    {
        /// <summary>
        /// Saves as "fileName.png" or "fileName.jpg" in DownloadPath, creating the folder when
        /// missing. With askDownloadPath a save dialog chooses the file instead. Returns the
        /// written path, or null when the dialog is cancelled.
        /// </summary>
        public string? SaveImage(BitmapSource img, string fileName, bool askDownloadPath)
        {
            var setting = SettingMng.Instance.Setting;
            bool isJpeg = setting.CaptureSaveFormat == EnumCaptureSaveFormat.JPEG;
            string extension = isJpeg ? ".jpg" : ".png";
            string path;

            if (askDownloadPath)
            {
                var dialog = new SaveFileDialog
                {
                    FileName = fileName + extension,
                    DefaultExt = extension,
                    Filter = isJpeg ? "JPEG (*.jpg)|*.jpg" : "PNG (*.png)|*.png",
                    InitialDirectory = setting.DownloadPath
                };
                if (dialog.ShowDialog() != true)
                {
                    return null;
                }
                path = dialog.FileName;
            }
            else
            {
                Directory.CreateDirectory(setting.DownloadPath);
                path = Path.Combine(setting.DownloadPath, fileName + extension);
            }

            BitmapEncoder encoder = isJpeg ? new JpegBitmapEncoder { QualityLevel = setting.JpegQuality } : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(img));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
            return path;
        }
    }
}
