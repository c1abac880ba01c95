using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.View.CustomControl;
using Fenravik.Core.Wpf.Services;

namespace ezCapture.Service.Output
{
    /// <summary>
    /// 캡처 결과 처리: 목록 추가, 테두리, 저장, 클립보드, 편집창, 메인창 표시.
    /// </summary>
    public class CaptureResultHandler
    {
        private readonly ObservableCollection<CaptureResultContext> _store;
        private readonly ImageSaveService _saveService;
        private readonly ClipboardService _clipboardService;
        private readonly Dispatcher _dispatcher;

        public CaptureResultHandler(ObservableCollection<CaptureResultContext> store, ImageSaveService saveService, ClipboardService clipboardService, Dispatcher dispatcher)
        {
            _store = store;
            _saveService = saveService;
            _clipboardService = clipboardService;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// The strategies' onComplete. Invoke runs it on the UI thread and waits, so the result is
        /// read as it is when the strategy reports it.
        /// </summary>
        public void HandleResult(CaptureResultContext capture)
        {
            _dispatcher.Invoke(() =>
            {
                switch (capture.CaptureResultType)
                {
                    // Wait only comes from a video that is still being converted.
                    case EnumCaptureResultType.Success:
                    case EnumCaptureResultType.Wait:
                        StoreResult(capture);
                        break;
                    case EnumCaptureResultType.Canceled:
                        App.Instance.AppWindowsShow();
                        break;
                    case EnumCaptureResultType.Error:
                        App.Instance.AppWindowsShow();
                        var messageBox = new CustomMessageBoxWindow(CoreLanguageManager.Instance.GetLocalizedString("Message_CaptureFailed"), CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow);
                        messageBox.ShowError_ContactSupport_Message();
                        messageBox.Show();
                        break;
                }
            });
        }

        /// <summary>
        /// The list keeps the image as captured (the list's Copy and Save add the border again);
        /// the border goes only on what is saved and copied here.
        /// </summary>
        private void StoreResult(CaptureResultContext capture)
        {
            SettingModel setting = SettingMng.Instance.Setting;
            _store.Insert(0, capture);

            if (capture.CaptureType == EnumCaptureType.Video)
            {
                // A video's Name is the full path of its recorded file.
                capture.SavedFilePath = capture.Name;
            }
            else
            {
                BitmapSource img = CaptureService.Instance.ApplyBorderIfNeeded(capture);
                if (setting.IsAutoSave)
                {
                    capture.SavedFilePath = _saveService.SaveImage(img, "Capture_" + capture.Name, setting.AllowAskDownloadPath);
                }
                if (setting.IsClipboard)
                {
                    // Circle and round captures, and any capture with a rounded border, have
                    // transparent corners, which only PNG data keeps; as in the list's Copy, PNG
                    // data is always added.
                    _clipboardService.CopyClipboardImage(img, true);
                }
            }

            if (setting.ShowMainWindowAfterCapture)
            {
                App.Instance.AppWindowsShow();
            }
            // The editor opens last so it comes up in front of the main window.
            if (setting.IsViewerAutoOpen && capture.CaptureType != EnumCaptureType.Video)
            {
                OpenCaptureView(capture);
            }
        }

        /// <summary>
        /// An image opens in the editor; a video plays in the system's default player.
        /// </summary>
        public void OpenCaptureView(CaptureResultContext capture)
        {
            // The list's double-click handler passes null when its sender is not a Border.
            if (capture is null)
            {
                return;
            }

            if (capture.CaptureType == EnumCaptureType.Video)
            {
                // The recorder points Name at the .mkv when the conversion fails and the .mp4 is
                // deleted.
                try
                {
                    Process.Start(new ProcessStartInfo(capture.Name) { UseShellExecute = true });
                }
                catch (Exception) { }
                return;
            }

            new ezCapture.View.CaptureViewerWindow { DataContext = new ezCapture.ViewModel.CaptureViewerViewModel(capture) }.Show();
        }
    }
}
