/*
 * Runs a screen recording over a rectangle the user places inside the capture window, and pairs it
 * with a separate remote-control tool window. The rectangle is kept in window units in
 * CaptureProperty; each change is projected to screen pixels and copied into CaptureService's
 * shared VideoOption. Setting IsRecording to true saves the area and options and awaits
 * CaptureService.ExecuteCaptureVideo under a fresh cancellation token, while ffmpeg log lines
 * update RecordingTime. The result is either passed on through Capture or shown as an error, and
 * setting IsRecording to false cancels the token and closes. A global key hook handles Escape
 * outside recording, and Dispose removes the hook subscription and event handlers.
 */
using CommunityToolkit.Mvvm.Input;
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service;
using ezCapture.View;
using ezCapture.View.CustomControl;
using Fenravik.Core.Foundation.Models;
using Fenravik.Core.Wpf.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ezCapture.Service.KeyHook;

namespace ezCapture.ViewModel
{
    /// <summary>
    /// 동영상 캡처 뷰모델
    /// </summary>
    public class CaptureVideoViewModel : BaseCaptureViewModel
    {
        /// <summary>
        /// 녹화 원격 제어창
        /// </summary>
        VideoCaptureToolWindow remoteControlWindow;

        /// <summary>
        /// 녹화 취소 토큰
        /// </summary>
        CancellationTokenSource cancelToken;

        /// <summary>
        /// 캡처 영역 로드 완료 여부
        /// </summary>
        bool isSizeChanged;

        /// <summary>
        /// 캡처 영역의 x좌표
        /// </summary>
        public double CaptureAreaLeft
        {
            get => CaptureProperty.CaptureAreaLeft;
            set
            {
                CaptureProperty.CaptureAreaLeft = value;
                OnPropertyChanged(nameof(CaptureAreaLeft));
                // Each of the four area setters reprojects the rectangle, so LoadCaptureArea,
                // which assigns height, width, top and left one by one, runs
                // SetCaptureAreaToCapture four times, and the earlier runs see a partly updated
                // rectangle.
                SetCaptureAreaToCapture();
            }
        }

        /// <summary>
        /// 캡처 영역의 y좌표
        /// </summary>
        public double CaptureAreaTop
        {
            get => CaptureProperty.CaptureAreaTop;
            set
            {
                CaptureProperty.CaptureAreaTop = value;
                OnPropertyChanged(nameof(CaptureAreaTop));
                SetCaptureAreaToCapture();
            }
        }

        /// <summary>
        /// 캡처 영역의 너비
        /// </summary>
        public double CaptureAreaWidth
        {
            get => CaptureProperty.CaptureAreaWidth;
            set
            {
                CaptureProperty.CaptureAreaWidth = value;
                OnPropertyChanged(nameof(CaptureAreaWidth));
                SetCaptureAreaToCapture();
            }
        }

        /// <summary>
        /// 캡처 영역의 높이
        /// </summary>
        public double CaptureAreaHeight
        {
            get => CaptureProperty.CaptureAreaHeight;
            set
            {
                CaptureProperty.CaptureAreaHeight = value;
                OnPropertyChanged(nameof(CaptureAreaHeight));
                SetCaptureAreaToCapture();
            }
        }

        /// <summary>
        /// 캡처 컨트롤 툴의 X좌표
        /// </summary>
        int captureToolLeft;
        public int CaptureToolLeft
        {
            get => captureToolLeft;
            set => SetProperty(ref captureToolLeft, value);
        }

        /// <summary>
        /// 캡처 컨트롤 툴의 Y좌표
        /// </summary>
        int captureToolTop;
        public int CaptureToolTop
        {
            get => captureToolTop;
            set => SetProperty(ref captureToolTop, value);
        }

        /// <summary>
        /// 촬영 시간
        /// </summary>
        string recordingTime="00:00";
        public string RecordingTime
        {
            get => recordingTime;
            set => SetProperty(ref recordingTime, value);
        }

        /// <summary>
        /// 동영상 촬영 여부
        /// </summary>
        bool isRecording;
        public bool IsRecording
        {
            get => isRecording;
            set
            {
                // Without this guard, the nested Close below would set IsRecording to false again
                // and re-enter this branch.
                if (value == isRecording)
                {
                    return;
                }

                // The field is updated before Close runs, so the Close called here sees
                // isRecording as false and goes straight to Cancel instead of recursing.
                SetProperty(ref isRecording, value);
                if (isRecording)
                {
                    // StartRecording is async void, so the setter returns as soon as the recording
                    // starts, not when it ends.
                    StartRecording();
                }
                else
                {
                    // The token is null until the first recording starts, so null is tolerated.
                    cancelToken?.Cancel();
                    Close();
                }
            }
        }

        string _recordingHotkeyTooltip;
        public string RecordingHotkeyTooltip
        {
            get => _recordingHotkeyTooltip;
            private set => SetProperty(ref _recordingHotkeyTooltip, value);
        }

        /// <summary>
        /// Recording toolbar button의 ToolTip 문자열을 hotkey binding을 포함한 형태로 재계산.
        /// HotkeyRecordingStartEnd 변경 시점에 호출.
        /// </summary>
        internal void UpdateRecordingHotkeyTooltip()
        {
            var localized = CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_ToolTip_StartStop");
            var hotkeyStr = SettingMng.Instance.Setting?
                .HotkeyRecordingStartEnd?.ToDisplayString() ?? string.Empty;
            // When there is no setting or no hotkey, the hotkey part is empty and the tooltip is
            // just the localized text.
            RecordingHotkeyTooltip = localized + hotkeyStr;
        }

        public System.Collections.Generic.List<string> PreloadedAudioDevices { get; internal set; }

        /// <summary>
        /// Indicator phase일 때 true. OnHostKeyDown에서 Close 대신 Indicator의 취소 핸들러를 호출하도록 구분.
        /// </summary>
        bool _isIndicatorPhase;

        /// <summary>
        /// Indicator 윈도우가 등록한 cancel 핸들러. Esc 입력 시 호출된다.
        /// </summary>
        System.Action _indicatorCancelAction;

        /// <summary>
        /// While this phase is set, Escape from the key hook runs cancelAction on the UI thread
        /// instead of Close; ClearIndicatorPhase restores the Close path.
        /// </summary>
        public void SetIndicatorPhase(System.Action cancelAction)
        {
            _isIndicatorPhase = true;
            _indicatorCancelAction = cancelAction;
        }

        public void ClearIndicatorPhase()
        {
            _isIndicatorPhase = false;
            _indicatorCancelAction = null;
        }

        /// <summary>
        /// 시스템 소리 녹음 가능 여부 (virtual-audio-capturer 지원)
        /// </summary>
        public bool CanAudioRecord { get; private set; }

        /// <summary>
        /// 오디오 장치 초기화가 완료되었는지 여부 (true여도 CanAudioRecord는 false일 수 있음)
        /// </summary>
        public bool AudioDeviceInitialized { get; private set; }

        /// <summary>
        /// Window Loaded 이벤트에서 호출. 백그라운드 스레드로 가져온 장치 목록을 적용합니다.
        /// </summary>
        public void ApplyAudioDevices(List<string> devices)
        {
            // A null list still marks initialization as done, with system audio unavailable, and
            // leaves MicDevices and the saved option flags as they were.
            if (devices == null)
            {
                CanAudioRecord = false;
                AudioDeviceInitialized = true;
                return;
            }

            // System sound is available only when the list holds an entry equal to
            // Global.BaseAudioDeviceName under ordinary case-sensitive string comparison.
            CanAudioRecord = devices.Contains(Global.BaseAudioDeviceName);

            if (CanAudioRecord)
            {
                CaptureService.Instance.VideoOption.AudioDeviceName = Global.BaseAudioDeviceName;
            }

            // Every other entry counts as a microphone; for example, ["A", base, "B"] gives
            // MicDevices ["A","B"] and CanAudioRecord true.
            var mic = devices.Where(d => d != Global.BaseAudioDeviceName).ToList();
            MicDevices = mic;

            var option = CaptureService.Instance.VideoOption;
            // A system-audio preference restored from settings is turned off when its device is
            // missing, so a recording never asks for an absent device.
            if (option.IsAudio && !CanAudioRecord)
                option.IsAudio = false;

            // A saved microphone that is no longer present is cleared and turned off; an empty
            // saved name is left alone.
            if (!string.IsNullOrEmpty(option.MicDeviceName) && !mic.Contains(option.MicDeviceName))
            {
                option.MicDeviceName = string.Empty;
                option.IsMic = false;
            }

            // Set last, so anything that waits on this flag sees the option values already
            // adjusted.
            AudioDeviceInitialized = true;
        }

        private List<string> _micDevices;
        public List<string> MicDevices
        {
            get => _micDevices;
            private set => SetProperty(ref _micDevices, value);
        }

        // 단축키 구독
        ezCapture.Service.KeyHook.HookSubscription _subscription;

        // Esc 가드용 활성 상태 플래그.
        volatile bool _isMainWindowActive;
        /// <summary>
        /// These flags are written by window Activated and Deactivated events and read in
        /// OnHostKeyDown, which runs on the hook thread, hence volatile.
        /// </summary>
        volatile bool _isRemoteWindowActive;

        public CaptureVideoViewModel()
        {
            // Design mode short-circuit: skip hotkey subscription when the designer creates an instance.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                // In design mode no hotkey subscription is made, CloseCommand stays null and
                // VideoOption is not rebuilt.
                return;
            }
            CloseCommand = new RelayCommand(Close);

            var setting = SettingMng.Instance.Setting;

            // VideoOption is rebuilt from saved settings each time this view model is created; its
            // Left, Top, Width and Height are filled in later by SetCaptureAreaToCapture, and
            // AudioDeviceName may be replaced by ApplyAudioDevices.
            CaptureService.Instance.VideoOption = new VideoOption()
            {
                IsAudio = setting.IsAudio,
                IsMic = setting.IsMic,
                MicDeviceName = setting.MicDeviceName,
                AudioDeviceName = setting.AudioDeviceName,
                ShowMouse = setting.ShowMouse,
                RecordingFormat = setting.RecordingFormat,
                QualityMp4 = setting.QualityMp4,
                OutputFrameMp4 = setting.OutputFrameMp4,
            };

            // ESC 처리를 위해 HookHost에 등록 — Dispose()에서 해제.
            _subscription = HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown);
        }

        protected override void LoadedWindow()
        {
            base.LoadedWindow();
            // The Closing handler stops a recording without calling back into Close.
            GetWindow.Closing += GetWindow_Closing;

            // Esc 가드용 활성 상태 추적.
            GetWindow.Activated += OnMainWindowActivated;
            GetWindow.Deactivated += OnMainWindowDeactivated;
            // The window may already be active before these handlers are attached, so the flag
            // starts from the current state.
            _isMainWindowActive = GetWindow.IsActive;
        }

        void OnMainWindowActivated(object sender, System.EventArgs e) => _isMainWindowActive = true;
        void OnMainWindowDeactivated(object sender, System.EventArgs e) => _isMainWindowActive = false;
        void OnRemoteWindowActivated(object sender, System.EventArgs e) => _isRemoteWindowActive = true;
        void OnRemoteWindowDeactivated(object sender, System.EventArgs e) => _isRemoteWindowActive = false;

        protected override void ContentRenderedWindow()
        {
            base.ContentRenderedWindow();
            // The remote-control window is opened only after the capture window has rendered,
            // because it needs this window as its Owner.
            ShowRemoteControlWindow();
        }

        private void GetWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops without the setter's Close(): its CancelCapture would Close() this closing window, which throws.
            isRecording = false;
            // The field was set directly, bypassing the setter, so bindings are notified by hand.
            OnPropertyChanged(nameof(IsRecording));
            // Cancelling lets the awaited ExecuteCaptureVideo in StartRecording end; if nothing
            // was recorded, StartRecording then returns without showing anything.
            cancelToken?.Cancel();
        }

        /// <summary>
        /// 화면 녹화 원격 제어창 표시
        /// </summary>
        void ShowRemoteControlWindow()
        {
            try
            {
                // The tool window is created once and shares this view model as its DataContext;
                // its activation events drive _isRemoteWindowActive.
                if (remoteControlWindow == null)
                {
                    remoteControlWindow = new VideoCaptureToolWindow()
                    {
                        Owner = this.GetWindow,
                        WindowStartupLocation = WindowStartupLocation.Manual,
                        DataContext = this
                    };
                    remoteControlWindow.Activated += OnRemoteWindowActivated;
                    remoteControlWindow.Deactivated += OnRemoteWindowDeactivated;
                }
                if (remoteControlWindow.IsVisible == false)
                {
                    // Show creates the window and its handle, and the window is then hidden at
                    // once; a hidden window reports IsVisible false, so each later call repeats
                    // this pair.
                    remoteControlWindow.Show();
                    remoteControlWindow.Visibility = Visibility.Hidden;
                }
                remoteControlWindow.Activate();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// HookHost 구독 핸들러. 녹화 중이 아닐 때 ESC를 처리한다.
        /// Indicator 단계에서는 등록된 취소 핸들러를, 그 외에는 메인 또는 원격 제어창이 활성일 때 Close를 호출한다.
        /// </summary>
        void OnHostKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode != System.Windows.Forms.Keys.Escape || isRecording)
            {
                return;
            }

            // 훅 스레드에서 호출되므로 UI 스레드로 마샬링한다.
            if (_isIndicatorPhase)
            {
                // The action is copied to a local so that a ClearIndicatorPhase call on the UI
                // thread between the check and the call cannot turn it into null.
                var cancelAction = _indicatorCancelAction;
                if (cancelAction is not null) HookHost.InvokeOnUi(cancelAction);
                return;
            }

            // Escape pressed while another application has focus is ignored, because neither
            // window of this recorder is active.
            if (!_isMainWindowActive && !_isRemoteWindowActive) return;

            // The hook fires on its own thread, so Close is marshaled to the UI thread.
            HookHost.InvokeOnUi(Close);
        }

        /// <summary>ESC 용 닫기 Command (메인 레코더 Window).</summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// 캡처화면 종료
        /// </summary>
        private void Close()
        {
            // While recording, the setter cancels the token and its nested Close calls Cancel;
            // Cancel then runs here as well.
            if (isRecording)
            {
                IsRecording = false;
            }
            Cancel();
        }

        protected override void DpiChangedWindow()
        {
            base.DpiChangedWindow();
        }

        protected override void SizeChangedWindow()
        {
            base.SizeChangedWindow();
            // LoadCaptureArea is async void and waits 100 ms first, so the area is applied after
            // this handler has returned.
            LoadCaptureArea();
        }

        /// <summary>
        /// 창 위치 변경시 호출
        /// </summary>
        protected override void LayoutUpdatedWindow()
        {
            base.LayoutUpdatedWindow();

            // 창 크기가 바뀔때만 체크
            if (isSizeChanged == false)
            {
                return;
            }

            CheckOustsideMonitor();
        }

        /// <summary>
        /// 캡쳐영역 로드
        /// </summary>
        public async void LoadCaptureArea()
        {
            //화면에 보여지기전에 실행되면 PointToScreen을 호출할때 잘못된 값이 가져와서 잘때로 가도록 조정
            await Task.Delay(100);

            var setting = SettingMng.Instance.Setting;

            // int.MinValue in the saved top or left marks that no video capture position has been
            // stored.
            if (setting.VideoCaptureTop == int.MinValue || setting.VideoCaptureLeft == int.MinValue)
            {
                // 기록값이 없으면 이전에 지정된 위치 가져옴
                if (setting.SizeSpecifiedCaptureTop != int.MinValue && setting.SizeSpecifiedCaptureLeft != int.MinValue)
                {
                    // The fallback copies the whole rectangle (position and size) from the
                    // size-specified capture settings, but only when both of its coordinates are
                    // stored.
                    setting.VideoCaptureTop = setting.SizeSpecifiedCaptureTop;
                    setting.VideoCaptureLeft = setting.SizeSpecifiedCaptureLeft;
                    setting.VideoCaptureWidth = setting.SizeSpecifiedCaptureWidth;
                    setting.VideoCaptureHeight = setting.SizeSpecifiedCaptureHeight;
                }
            }

            // Size is applied before position; the position is checked again because the fallback
            // above may not have filled it.
            CaptureAreaHeight = setting.VideoCaptureHeight;
            CaptureAreaWidth = setting.VideoCaptureWidth;
            if (setting.VideoCaptureTop == int.MinValue || setting.VideoCaptureLeft == int.MinValue)
            {
                ///초기 캡처화면 영역 위치 조정
                Point point = GetDefaultCapturePosition(200);
                CaptureAreaLeft = point.X;
                CaptureAreaTop = point.Y;
            }
            else
            {
                //기록된 캡처영역 위치
                CaptureAreaTop = setting.VideoCaptureTop;
                CaptureAreaLeft = setting.VideoCaptureLeft;
            }
            // Setting this before the check lets later LayoutUpdated events repeat the monitor
            // check.
            isSizeChanged = true;
            CheckOustsideMonitor();
            // The window is made visible only after the area has been placed and checked.
            WindowVisible = Visibility.Visible;
        }

        /// <summary>
        /// 캡쳐영역을 실제 캡쳐에 반영
        /// </summary>
        private void SetCaptureAreaToCapture()
        {
            // Both sizes at zero means the area has not been loaded yet; a zero in only one of
            // them still goes through.
            if (CaptureAreaWidth == 0 && CaptureAreaHeight == 0)
                return;

            //캡처 윈도우의 좌상단 좌표를 실제 윈도우 핸들 좌표로 변경
            Point captureWindowPoint = new Point(0, 0);

            try
            {
                // PointToScreen adds the window's screen position and applies DPI scaling, so a
                // left of 10 units inside a window whose client origin is at pixel 100, at 150%
                // scaling, gives 115.
                captureWindowPoint = GetWindow.PointToScreen(new Point(CaptureAreaLeft, CaptureAreaTop));
            }
            catch (InvalidOperationException)
            {
                // WPF throws InvalidOperationException when the window has no presentation source;
                // the method then stops and VideoOption keeps its previous values.
                return;
            }
            catch (Exception)
            {
            }

            // VideoOption rounds while CaptureProperty truncates, so 115.6 becomes 116 in one and
            // 115 in the other.
            CaptureService.Instance.VideoOption.Left = (int)Math.Round(captureWindowPoint.X);
            CaptureService.Instance.VideoOption.Top = (int)Math.Round(captureWindowPoint.Y);

            CaptureProperty.CaptureLeft = (int)captureWindowPoint.X;
            CaptureProperty.CaptureTop = (int)captureWindowPoint.Y;

            //캡처 윈도우의 우하단 좌표를 실제 윈도우 핸들 좌표로 변경
            Point captureWindowPoint2 = new Point(0, 0);

            try
            {
                captureWindowPoint2 = GetWindow.PointToScreen(new Point(CaptureAreaLeft + CaptureAreaWidth, CaptureAreaTop + CaptureAreaHeight));
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (Exception)
            {
            }

            // The pixel size is the distance between the two projected corners, so DPI scaling is
            // included: 200 units at 150% gives 300 pixels.
            var pixelWidth = (int)Math.Round(captureWindowPoint2.X - captureWindowPoint.X);
            var pixelHeight = (int)Math.Round(captureWindowPoint2.Y - captureWindowPoint.Y);

            //FFmpeg 을 이용한 동영상 촬영은 가로, 세로 픽셀 수가 홀수일 경우 동영상을 촬영할 수 없는 현상이 발생한다.
            //이를 방지하기 위해 아래와 같이 홀수일 경우 +1을 해준다.
            if (pixelWidth % 2 == 1)
            {
                // Growing the area by one unit goes through the setter, which calls this method
                // again, so the size keeps growing until the width is even and then the height is
                // checked; with 99 units at 100%, the width becomes 100 on the second pass.
                CaptureAreaWidth = CaptureAreaWidth + 1;
            }
            else if (pixelHeight % 2 == 1)
            {
                CaptureAreaHeight = CaptureAreaHeight + 1;
            }
            else
            {
                // VideoOption and CaptureProperty get the size only once both dimensions are even.
                CaptureService.Instance.VideoOption.Width = pixelWidth;
                CaptureService.Instance.VideoOption.Height = pixelHeight;
                CaptureProperty.CaptureWidth = pixelWidth;
                CaptureProperty.CaptureHeight = pixelHeight;
            }
        }

        /// <summary>
        /// 캡쳐영역이 모니터를 벗어났는지 확인
        /// </summary>
        void CheckOustsideMonitor()
        {
            bool isOnMonitor = UtilMng.Instance.CheckOustsideMonitor(CaptureProperty.CaptureLeft, CaptureProperty.CaptureTop,
                CaptureProperty.CaptureWidth, CaptureProperty.CaptureHeight, Monitors);

            // true from UtilMng means the area is on a monitor and nothing changes.
            if (isOnMonitor)
                return;

            // Without monitor information, the area keeps its position.
            if (Monitors == null || primaryMonitor == null)
                return;

            try
            {
                // An area that falls outside every monitor is moved back to the default position.
                Point point = GetDefaultCapturePosition(100);
                CaptureAreaLeft = point.X;
                CaptureAreaTop = point.Y;
            }
            catch
            {
                ///모니터가 한개일때 Width가 음수로 계산되워 에러가 발생하기도 한다.
            }
        }

        protected override void SetCaptureWindowBound()
        {
            base.SetCaptureWindowBound();
            // Moving the window changes the mapping from window to screen, so the pixel rectangle
            // is recomputed.
            SetCaptureAreaToCapture();
        }

        /// <summary>
        /// 동영상 옵션 설정값을 Setting 인메모리에 반영
        /// </summary>
        private void SaveVideoSettingsToConfig()
        {
            var opt = CaptureService.Instance.VideoOption;
            var s = SettingMng.Instance.Setting;

            s.IsAudio = opt.IsAudio;
            // IsMic is saved from whether a microphone name is set, not from opt.IsMic.
            s.IsMic = !string.IsNullOrEmpty(opt.MicDeviceName);
            s.MicDeviceName = opt.MicDeviceName;
            s.AudioDeviceName = opt.AudioDeviceName;
            s.RecordingFormat = opt.RecordingFormat;
            s.QualityMp4 = opt.QualityMp4;
            s.ShowMouse = opt.ShowMouse;
            s.OutputFrameMp4 = opt.OutputFrameMp4;
        }

        /// <summary>
        /// 동영상 촬영
        /// </summary>
        private async void StartRecording()
        {
            //화면 미리보기에서 설정한 캡처 영역을 레지스트리에 저장
            var setting = SettingMng.Instance.Setting;
            // The rectangle is saved in window units, rounded, so the next LoadCaptureArea
            // restores the same area; Save writes it out before recording begins.
            setting.VideoCaptureTop = (int)Math.Round(CaptureAreaTop);
            setting.VideoCaptureLeft = (int)Math.Round(CaptureAreaLeft);
            setting.VideoCaptureHeight = (int)Math.Round(CaptureAreaHeight);
            setting.VideoCaptureWidth = (int)Math.Round(CaptureAreaWidth);
            SaveVideoSettingsToConfig();
            SettingMng.Instance.Save();

            try
            {
                //캡처영역 가져옴
                CaptureService.Instance.VideoOption.Left = CaptureProperty.CaptureLeft;
                CaptureService.Instance.VideoOption.Top = CaptureProperty.CaptureTop;
                CaptureService.Instance.VideoOption.Height = CaptureProperty.CaptureHeight;
                CaptureService.Instance.VideoOption.Width = CaptureProperty.CaptureWidth;

                //취소 토큰
                cancelToken = new CancellationTokenSource();

                CaptureService.Instance.ReceivedFFmpegLog += FFmpeg_ReceivedLog;
                // The log handler stays attached only for the length of this await; if an
                // exception is thrown, the line below is skipped and Dispose removes the handler
                // instead.
                VideoRecordDataContext video = await CaptureService.Instance.ExecuteCaptureVideo(cancelToken.Token);
                CaptureService.Instance.ReceivedFFmpegLog -= FFmpeg_ReceivedLog;

                //취소 처리된 경우
                if (cancelToken.IsCancellationRequested && video.IsRecorded == false)
                {
                    return;
                }

                //캡처가 실패한 경우 (프로세스 시작 실패 포함)
                if (video.IsRecorded == false)
                {
                    string errorMessage;
                    // A StartResult maps a process start outcome to its message; without one, the
                    // process started but the recording did not complete.
                    if (video.StartResult.HasValue)
                    {
                        errorMessage = video.StartResult.Value switch
                        {
                            ProcessStartResult.AlreadyRunning =>
                                CoreLanguageManager.Instance.GetLocalizedString("Video_AlreadyRunning"),
                            ProcessStartResult.FileNotFound =>
                                CoreLanguageManager.Instance.GetLocalizedString("Video_FfmpegNotFound"),
                            ProcessStartResult.StartFailed =>
                                CoreLanguageManager.Instance.GetLocalizedString("Video_StartFailed"),
                            ProcessStartResult.ProcessFailed =>
                                CoreLanguageManager.Instance.GetLocalizedString("Video_ProcessFailed"),
                            ProcessStartResult.InsufficientPermission =>
                                CoreLanguageManager.Instance.GetLocalizedString("Video_InsufficientPermission"),
                            _ => CoreLanguageManager.Instance.GetLocalizedString("Video_UnknownError")
                        };
                    }
                    else
                    {
                        errorMessage = CoreLanguageManager.Instance.GetLocalizedString("Video_RecordingIncomplete");
                    }
                    CloseAndShowError(errorMessage);
                    return;
                }

                if (video.MicFailed)
                {
                    // When the microphone failed, the video is still passed on through Capture
                    // before the error dialog appears.
                    Capture(video);
                    IsRecording = false;
                    CustomMessageBoxWindow msgBox = new CustomMessageBoxWindow(CoreLanguageManager.Instance.GetLocalizedString("Video_MicNotIncluded"),
                        CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow);
                    msgBox.ShowError_ContactSupport_Message();
                    msgBox.ShowDialog();
                    return;
                }

                if (video.MergeFailed)
                {
                    Capture(video);
                    IsRecording = false;
                    CustomMessageBoxWindow msgBox = new CustomMessageBoxWindow(CoreLanguageManager.Instance.GetLocalizedString("Video_MergeFailed"),
                        CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow);
                    msgBox.ShowError_ContactSupport_Message();
                    msgBox.ShowDialog();
                    return;
                }

                Capture(video);
                // Capture runs before IsRecording is cleared; clearing it cancels the now-finished
                // token and closes the window.
                IsRecording = false;

                // The low-disk notice comes after the result has been passed on, so the video is
                // not held back by the dialog.
                if (video.DiskSpaceLow)
                {
                    new CustomMessageBoxWindow(CoreLanguageManager.Instance.GetLocalizedString("Message_Recording_LowDiskSpace"), CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow).ShowDialog();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is reported with the exception text appended on a new line.
                CloseAndShowError(CoreLanguageManager.Instance.GetLocalizedString("Video_ProcessFailed") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// 촬영을 종료하고 오류 메세지 표시
        /// </summary>
        void CloseAndShowError(string message)
        {
            // Like window Closing, this sets the field directly instead of using the setter, so
            // Close does not run a second time; the dialog is shown after the window has been
            // cancelled.
            isRecording = false;
            OnPropertyChanged(nameof(IsRecording));
            cancelToken?.Cancel();
            Cancel();
            CustomMessageBoxWindow customMessageBoxWindow = new CustomMessageBoxWindow(message,
                CustomMessageBoxWindow.MessageBoxMode.Ok, EnumWindow.MainWindow);
            customMessageBoxWindow.ShowError_ContactSupport_Message();
            customMessageBoxWindow.ShowDialog();
        }

        /// <summary>
        /// 캡쳐 실행
        /// </summary>
        private void Capture(VideoRecordDataContext video)
        {
            VideoCaptureEventArgs e = new VideoCaptureEventArgs()
            {
                Video = video
            };

            // Disposing first removes the hook subscription and the log handler before
            // OnExecuteCapture handlers run.
            Dispose();

            OnExecuteCapture(e);
        }


        /// <summary>
        /// 녹화 시간 표시를 위해 ffpmeg 라인 데이터 계산
        /// </summary>
        private void FFmpeg_ReceivedLog(object sender, DataReceivedEventArgs e)
        {
            string line = e.Data;

            // ffmpeg also sends null or empty lines, which are skipped; lines that do not match
            // the progress pattern are ignored too.
            if (string.IsNullOrEmpty(line))
                return;

            // frame=  441 fps= 59 q=29.0 size=    1834kB time=00:00:07.26 bitrate=2067.1kbits/s speed=0.971x
            const string pattern = @"frame=\s*(\d+)\s+fps=\s*([\d.]+)\s+q=\s*([-+]?\d*\.?\d+)\s+size=\s*([\w.]+)\s+time=([\d:.]+)\s+bitrate=\s*([\d.]+)kbits/s";
            Match match = Regex.Match(line, pattern);
            if (match.Success)
            {
                string frame = match.Groups[1].Value;
                string fps = match.Groups[2].Value;
                string q = match.Groups[3].Value;
                string size = match.Groups[4].Value;
                string time = match.Groups[5].Value;
                string bitrate = match.Groups[6].Value;

                // Only the time group is used; "00:00:07.26" parses to 7.26 seconds, formats as
                // "00:00:07" and is shortened to "00:07", while "01:02:03" keeps its hours.
                TimeSpan dt = TimeSpan.Parse(time);
                string timeText = dt.ToString(@"hh\:mm\:ss");

                if (timeText.StartsWith("00:"))
                {
                    timeText = timeText.Substring(3);
                }

                RecordingTime = timeText;
            }
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        ///취소,종료에 의해서 현재 윈도우가 닫혀질 때 호출됨
        protected override void ClosingWindow()
        {
            base.ClosingWindow();
        }

        public override void Dispose()
        {
            // HookHost에서 구독 해제 — Window 닫힘과 함께 정리.
            _subscription?.Dispose();
            // Clearing the field makes the disposal of the subscription happen only once; removing
            // an event handler that is not attached has no effect.
            _subscription = null;
            // A recording that ended in an exception never reached its own unsubscribe.
            CaptureService.Instance.ReceivedFFmpegLog -= FFmpeg_ReceivedLog;

            // 활성 플래그 추적 해제 — Window 닫힌 뒤 영향 없도록.
            if (GetWindow != null)
            {
                GetWindow.Activated -= OnMainWindowActivated;
                GetWindow.Deactivated -= OnMainWindowDeactivated;
            }
            if (remoteControlWindow != null)
            {
                remoteControlWindow.Activated -= OnRemoteWindowActivated;
                remoteControlWindow.Deactivated -= OnRemoteWindowDeactivated;
            }
            base.Dispose();
        }
    }

    /// <summary>
    /// 동영상 캡처 이벤트 참조 매개변수 클래스
    /// </summary>
    public class VideoCaptureEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the finished recording to the handlers of OnExecuteCapture.
        /// </summary>
        public VideoRecordDataContext Video { get; set; }
    }
}
