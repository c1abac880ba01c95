/*
 * Acts as the application-wide entry point for captures. A lazily created single instance holds
 * one border, save and clipboard service, a video recording service and a table mapping each
 * capture type to a strategy. InitService must run first, since it stores the main window and
 * creates the video service, the result handler and the strategy table. ExecuteCapture looks up
 * the strategy for the requested type, hands it the result handler's HandleResult as the callback
 * for finished captures, and uses a flag to refuse overlapping runs. The remaining public methods
 * forward video, view, image border and output requests to those services.
 */
using ezCapture.DataContext;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using ezCapture.Common;
using System.Windows;
using System.Windows.Documents;
using ezCapture.Enums;
using ezCapture.Service.Capture;
using ezCapture.Service.Image;
using ezCapture.Service.Output;
using ezCapture.Service.Video;
using ezCapture.View;
using ezCapture.View.CustomControl;
using System.Diagnostics;
using ezCapture.ViewModel;
using Fenravik.Core.Enums;
using Fenravik.Core.Wpf.Services;

namespace ezCapture.Service
{
    public class CaptureService
    {
        private static readonly Lazy<CaptureService> instance = new Lazy<CaptureService>(() => new CaptureService());
        public static CaptureService Instance => instance.Value;

        private CaptureResultHandler? _resultHandler;
        private readonly ImageBorderService _borderService = new();
        private readonly ImageSaveService _saveService = new();
        private readonly ClipboardService _clipboardService = new();
        /// <summary>
        /// Null until InitService fills it; keyed by capture type, so each type resolves to at most
        /// one strategy.
        /// </summary>
        private Dictionary<EnumCaptureType, ICaptureStrategy>? _strategies;

        // 로그 이벤트 (GUI에서 구독하여 표시)
        public event EventHandler<DataReceivedEventArgs>? ReceivedFFmpegLog;

        private IVideoRecordingService _videoService;

        private MainWindow main;

        /// <summary>
        /// Set by the callback given to the video strategy in InitializeStrategies, so it holds the
        /// view model that strategy last reported.
        /// </summary>
        public CaptureVideoViewModel VideoViewModel;

        public Window MainWindowRef => main;


        private ObservableCollection<CaptureResultContext> storeCapture = new ObservableCollection<CaptureResultContext>();
        public ObservableCollection<CaptureResultContext> StoreCapture
        {
            get { return storeCapture; }
            set { storeCapture = value; }
        }

        /// <summary>
        /// Before InitService the getter yields null and the setter drops the value, because there
        /// is no video service yet.
        /// </summary>
        public VideoOption? VideoOption
        {
            get { return _videoService?.VideoOption; }
            set { if (_videoService != null) _videoService.VideoOption = value; }
        }

        public bool IsVideoRecording => _videoService?.IsRecording ?? false;

        public void InitService(MainWindow main)
        {
            this.main = main;
            _videoService = new VideoRecordingService();
            // Re-raises each FFmpeg log line through this class's own event with the original
            // sender, so the GUI subscribes here.
            _videoService.FFmpegLogReceived += (s, e) => ReceivedFFmpegLog?.Invoke(s, e);

            // The handler receives the same capture collection exposed by StoreCapture, plus the
            // main window's dispatcher.
            _resultHandler = new CaptureResultHandler(storeCapture, _saveService, _clipboardService, main.Dispatcher);
            InitializeStrategies();
        }

        private void InitializeStrategies()
        {
            _strategies = new Dictionary<EnumCaptureType, ICaptureStrategy>();

            // 영역 캡처 계열 파생공클래스 정의로 정의되어있는 객체 호출.
            foreach (var type in new[] { EnumCaptureType.Window, EnumCaptureType.UnitArea, EnumCaptureType.Drag_Rect, EnumCaptureType.Drag_Circle, EnumCaptureType.Drag_Round })
                _strategies[type] = RegionCaptureStrategy.Create(type);

            _strategies[EnumCaptureType.FullScreen] = new FullScreenCaptureStrategy();
            _strategies[EnumCaptureType.SizeSpecified] = new SizeSpecifiedCaptureStrategy();
            _strategies[EnumCaptureType.Scroll] = new ScrollCaptureStrategy(new ScrollImageStitcher());
            // The callback stores the view model handed back by the video strategy into the public
            // VideoViewModel field.
            _strategies[EnumCaptureType.Video] = new VideoCaptureStrategy(vm => VideoViewModel = vm);
        }

        internal void ExecuteCapture(EnumCaptureType type, TriggerSourceEnum source)
        {
            // Rejects a capture request while another ExecuteCapture call is still inside its try
            // block.
            if (isExecuteCapture)
                return;

            // Video is refused up front when no FFmpeg executable is configured; this happens
            // before the flag is set and windows are hidden, so nothing needs restoring.
            if (type == EnumCaptureType.Video && !FfmpegConfig.Exists)
            {
                var errMsg = CoreLanguageManager.Instance.GetLocalizedString("Video_FfmpegNotFound");
                var customAlertWindow = new CustomMessageBoxWindow(errMsg, CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow);
                customAlertWindow.ShowError_ContactSupport_Message();
                customAlertWindow.ShowDialog();
                return;
            }

            // Set desktop as foreground window to prevent ESC key from closing other apps after capture
            Common.Win32Api.SetDesktopAsForegroundWindow();

            isExecuteCapture = true;
            // The application's windows are hidden before the strategy runs, and the catch below
            // shows them again when the strategy throws.
            App.Instance.AppWindowsHide();

            try
            {
                if (_strategies.TryGetValue(type, out var strategy))
                {
                    // The strategy receives the trigger source and HandleResult as the callback
                    // for its results; a type with no entry in the table does nothing.
                    strategy.Execute(source, _resultHandler.HandleResult);
                }
            }
            catch (Exception ex)
            {
                LogService.Instance.WriteLog(ex.ToString());
                App.Instance.AppWindowsShow();
            }
            finally
            {
                // Cleared as soon as Execute returns or throws, so the guard covers only the
                // synchronous part of the strategy's work.
                isExecuteCapture = false;
            }
        }

        private bool isExecuteCapture = false;

        #region FFMPEG

        public Task<List<string>> GetAudioDevice()
        {
            // Requires InitService first, because unlike StopVideoProcess this call has no null
            // check.
            return _videoService.GetAudioDevicesAsync();
        }

        public Task<VideoRecordDataContext> ExecuteCaptureVideo(CancellationToken cancelToken)
        {
            return _videoService.StartRecordingAsync(cancelToken);
        }

        public void StopVideoProcess()
        {
            _videoService?.StopRecording();
        }

        #endregion

        #region VIEW

        public void OpenCaptureView(CaptureResultContext capture)
        {
            _resultHandler?.OpenCaptureView(capture);
        }

        #endregion

        #region IMG

        public BitmapSource AddRoundedBorderToImage(BitmapSource img, double borderThickness, double cornerRadius, System.Windows.Media.SolidColorBrush borderColor)
        {
            return _borderService.AddRoundedBorderToImage(img, borderThickness, cornerRadius, borderColor);
        }
        /// <summary>
        /// Returns the capture's own image unchanged when no border applies. Circle and rounded
        /// drags always go through the border service with capture.Radius. With the boundary
        /// setting off, their thickness is 0, so a Drag_Circle still gets a call with thickness 0
        /// and radius capture.Radius.
        /// </summary>
        public BitmapSource ApplyBorderIfNeeded(CaptureResultContext capture)
        {
            var img = capture.CaptureSource;
            var setting = SettingMng.Instance.Setting;

            if (capture.CaptureType is EnumCaptureType.Drag_Circle or EnumCaptureType.Drag_Round)
            {
                var border = setting.UseBoundary ? setting.BoundaryThickness : 0;
                img = _borderService.AddRoundedBorderToImage(capture.CaptureSource, border, capture.Radius, setting.BoundaryColor);
            }
            else if (setting.UseBoundary)
            {
                var border = setting.BoundaryThickness;
                // Other capture types get a border only when the boundary setting is on. The
                // configured corner radius is passed to GetRadius together with the image size and
                // the thickness.
                var r = UtilMng.Instance.GetRadius(capture.CaptureSource.PixelWidth, capture.CaptureSource.PixelHeight, border, setting.BoundaryCornerRadius);
                img = _borderService.AddRoundedBorderToImage(capture.CaptureSource, border, r, setting.BoundaryColor);
            }

            return img;
        }

        #endregion

        #region OUTPUT

        public string? SaveImage(BitmapSource img, string fileName, bool askDownloadPath)
        {
            return _saveService.SaveImage(img, fileName, askDownloadPath);
        }

        public void CopyClipboardImage(BitmapSource img, bool isPng)
        {
            _clipboardService.CopyClipboardImage(img, isPng);
        }

        #endregion
    }
}
