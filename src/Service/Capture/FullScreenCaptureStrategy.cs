using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service.Image;

namespace ezCapture.Service.Capture
{
    /// <summary>
    /// Captures the whole virtual screen (every monitor) at once, with no overlay.
    /// </summary>
    public class FullScreenCaptureStrategy : ICaptureStrategy
    {
        public EnumCaptureType CaptureType => EnumCaptureType.FullScreen;

        public void Execute(TriggerSourceEnum source, Action<CaptureResultContext>? onComplete)
        {
            var screen = System.Windows.Forms.SystemInformation.VirtualScreen;

            CaptureResultContext captureData = new CaptureResultContext()
            {
                CaptureResultType = EnumCaptureResultType.None,
                CaptureType = EnumCaptureType.FullScreen,
                CaptureDtm = System.DateTime.Now,
                Width = screen.Width,
                Height = screen.Height,
                Left = screen.Left,
                Top = screen.Top,
                TriggerSource = source
            };
            captureData.Name = captureData.CaptureDtm.ToString("yyyy_MMdd_HHmmss");

            try
            {
                // The main window was hidden in this same call; the desktop is given time to redraw
                // without it before the grab.
                Thread.Sleep(100);
                captureData.CaptureSource = ScreenCaptureHelper.CaptureToBitmapSource(captureData.Width, captureData.Height, captureData.Left, captureData.Top);
                captureData.CaptureResultType = captureData.CaptureSource == null ? EnumCaptureResultType.Error : EnumCaptureResultType.Success;
            }
            catch
            {
                captureData.CaptureResultType = EnumCaptureResultType.Error;
            }

            onComplete?.Invoke(captureData);
        }
    }
}
