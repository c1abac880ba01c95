using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service.Image;
using ezCapture.View;
using ezCapture.ViewModel;
using System.Windows;

namespace ezCapture.Service.Capture
{
    /// <summary>
    /// Region captures (window, unit area, rectangle, circle and rounded drags): the overlay picks the
    /// area as a dialog, and the area is captured in one shot. One class for all five, differing only
    /// in the overlay window it creates; each window sets its own view model as DataContext in XAML.
    /// </summary>
    public class RegionCaptureStrategy : ICaptureStrategy
    {
        private readonly Func<Window> _createWindow;

        public EnumCaptureType CaptureType { get; }

        private RegionCaptureStrategy(EnumCaptureType captureType, Func<Window> createWindow)
        {
            CaptureType = captureType;
            _createWindow = createWindow;
        }

        public static ICaptureStrategy Create(EnumCaptureType type) => type switch
        {
            // One overlay serves both; its view model picks window or element from CaptureProperty.CaptureType.
            EnumCaptureType.Window or EnumCaptureType.UnitArea => new RegionCaptureStrategy(type, () => new CaptureObjectWindow()),
            EnumCaptureType.Drag_Rect => new RegionCaptureStrategy(type, () => new CaptureCustomSizeWindow()),
            EnumCaptureType.Drag_Circle => new RegionCaptureStrategy(type, () => new CaptureCustomCircleWindow()),
            EnumCaptureType.Drag_Round => new RegionCaptureStrategy(type, () => new CaptureCustomRoundWindow()),
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };

        public void Execute(TriggerSourceEnum source, Action<CaptureResultContext>? onComplete)
        {
            Window captureWindow = _createWindow();

            if (captureWindow.DataContext is not BaseCaptureViewModel viewModel)
            {
                return;
            }

            viewModel.SetWindow(captureWindow);
            // The drag view models only draw for their own type, and the object view model chooses
            // window or element by it.
            viewModel.CaptureProperty.CaptureType = CaptureType;

            CaptureResultContext captureData = new CaptureResultContext()
            {
                CaptureResultType = EnumCaptureResultType.None,
                CaptureType = CaptureType
            };

            // Main windows are shown again only on cancel; on success the completion callback is
            // given the result.
            void CloseAndShowAppWindows()
            {
                App.Instance.AppWindowsShow();
                captureWindow.Close();
            }

            viewModel.CancelCapture += (sender, e) => CloseAndShowAppWindows();

            viewModel.ExecuteCapture += (sender, e) =>
            {
                var area = viewModel.CaptureProperty;

                // Enter before any area was chosen leaves nothing to capture, so it ends as a cancel.
                if (area.CaptureWidth <= 0 || area.CaptureHeight <= 0)
                {
                    CloseAndShowAppWindows();
                    return;
                }

                try
                {
                    captureWindow.Hide();
                    // The desktop is given time to redraw without the overlay before the grab.
                    Thread.Sleep(100);

                    captureData.CaptureDtm = System.DateTime.Now;
                    captureData.Name = captureData.CaptureDtm.ToString("yyyy_MMdd_HHmmss");
                    captureData.Width = area.CaptureWidth;
                    captureData.Height = area.CaptureHeight;
                    captureData.Left = area.CaptureLeft;
                    captureData.Top = area.CaptureTop;
                    captureData.TriggerSource = source;

                    // The overlay's radius is in window units; it is scaled to pixels as the area is,
                    // e.g. radius 20 over a 200-unit area captured as 300 pixels gives 30.
                    if (CaptureType is EnumCaptureType.Drag_Circle or EnumCaptureType.Drag_Round)
                    {
                        captureData.Radius = area.CaptureAreaRadius * area.CaptureWidth / area.CaptureAreaWidth;
                    }

                    // A null bitmap source is reported as Error instead of an exception.
                    captureData.CaptureSource = ScreenCaptureHelper.CaptureToBitmapSource(captureData.Width, captureData.Height, captureData.Left, captureData.Top);
                    captureData.CaptureResultType = captureData.CaptureSource == null ? EnumCaptureResultType.Error : EnumCaptureResultType.Success;
                }
                catch
                {
                    captureData.CaptureResultType = EnumCaptureResultType.Error;
                }

                captureWindow.Close();
                onComplete?.Invoke(captureData);
            };

            bool? result = captureWindow.ShowDialog();

            // A result already reported by ExecuteCapture is not overwritten with Canceled.
            if (result != true && captureData.CaptureResultType == EnumCaptureResultType.None)
            {
                captureData.CaptureResultType = EnumCaptureResultType.Canceled;
            }
        }
    }
}
