/*
 * Captures a user-placed rectangle. A modal CaptureSizeSpecifiedWindow hosts the region, and its
 * view model's ExecuteCapture event hides the window, grabs the rectangle as a BitmapSource and
 * passes the filled CaptureResultContext to onComplete. CancelCapture brings the app windows back
 * and closes the dialog. Execute blocks in ShowDialog, and a close with no reported result leaves
 * the context marked Canceled.
 */
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service.Image;
using ezCapture.View;
using ezCapture.ViewModel;

namespace ezCapture.Service.Capture
{
    public class SizeSpecifiedCaptureStrategy : ICaptureStrategy
    {
        public EnumCaptureType CaptureType => EnumCaptureType.SizeSpecified;

        public void Execute(TriggerSourceEnum source, Action<CaptureResultContext>? onComplete)
        {
            CaptureSizeSpecifiedWindow captureSizeSpecifiedWindow = new CaptureSizeSpecifiedWindow();

            // Without the expected view model there is nothing to wire, so Execute returns without
            // showing the window or calling onComplete.
            if (captureSizeSpecifiedWindow.DataContext is not CaptureSizeSpecifiedViewModel viewModel)
            {
                return;
            }

            viewModel.SetWindow(captureSizeSpecifiedWindow);

            CaptureResultContext captureData = new CaptureResultContext()
            {
                CaptureResultType = EnumCaptureResultType.None,
                CaptureType = EnumCaptureType.SizeSpecified
            };


            captureSizeSpecifiedWindow.Closed += (sender, e) => { };
            viewModel.CaptureProperty.CaptureType = CaptureType;

            viewModel.CancelCapture += (sender, e) => 
            {
                App.Instance.AppWindowsShow();
                captureSizeSpecifiedWindow.Close();
            };

            // Failures from hiding, grabbing or closing are caught below, so they still reach
            // onComplete with an Error result.
            viewModel.ExecuteCapture += (sender, e) =>
            {
                try
                {
                    captureSizeSpecifiedWindow.Hide();
                    // The desktop is given time to redraw without the overlay before the grab.
                    Thread.Sleep(100);

                    captureData.CaptureDtm = System.DateTime.Now;
                    captureData.Name = captureData.CaptureDtm.ToString("yyyy_MMdd_HHmmss");
                    captureData.Width = viewModel.CaptureProperty.CaptureWidth;
                    captureData.Height = viewModel.CaptureProperty.CaptureHeight;
                    captureData.Left = viewModel.CaptureProperty.CaptureLeft;
                    captureData.Top = viewModel.CaptureProperty.CaptureTop;
                    captureData.TriggerSource = source;

                    captureData.CaptureSource = ScreenCaptureHelper.CaptureToBitmapSource(captureData.Width, captureData.Height, captureData.Left, captureData.Top);
                    captureData.CaptureResultType = captureData.CaptureSource == null ? EnumCaptureResultType.Error : EnumCaptureResultType.Success;

                    // Closed before reporting, so the overlay is gone by the time onComplete runs.
                    captureSizeSpecifiedWindow.Close();
                    
                    onComplete?.Invoke(captureData);
                }
                catch
                {
                    captureData.CaptureResultType = EnumCaptureResultType.Error;
                    captureSizeSpecifiedWindow?.Close();
                    onComplete?.Invoke(captureData);
                }
            };

            bool? result = captureSizeSpecifiedWindow.ShowDialog();

            // A dialog closed without a capture is marked Canceled; a result already reported by
            // ExecuteCapture is not overwritten.
            if (result != true && captureData.CaptureResultType == EnumCaptureResultType.None)
            {
                captureData.CaptureResultType = EnumCaptureResultType.Canceled;
            }
        }
    }
}
