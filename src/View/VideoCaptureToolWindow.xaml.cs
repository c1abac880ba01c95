/*
 * Code-behind for a recording toolbar window placed over the capture area. It fills the format,
 * quality, size and microphone menus and writes each choice into the shared
 * CaptureService.Instance.VideoOption. Size choices are applied through the CaptureVideoViewModel
 * held in DataContext. Recording state flows both ways: the IsRecording dependency property pushes
 * into the view model and locks the option buttons, and Vm_PropertyChanged copies the view model's
 * value back. Audio availability is settled after Loaded, from preloaded devices or a device
 * query, with a fallback diagnosis that may register a DLL once and retry; ContentRendered then
 * positions the window, gathers monitor bounds and shows it.
 */
using Fenravik.Core.Wpf.Services;
using ezCapture.Common;
using ezCapture.Service;
using ezCapture.DataContext;
using ezCapture.ViewModel;
using ezCapture.View.CustomControl;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DrawingPoint = System.Drawing.Point;
using WinFormsScreen = System.Windows.Forms.Screen;

namespace ezCapture.View
{
    public partial class VideoCaptureToolWindow : Window
    {
        // Audio device availability tracking
        private bool _isAudioDeviceAvailable = false;
        /// <summary>
        /// Limits DLL registration to one try per window instance; a later diagnosis pass that
        /// still finds the DLL unregistered goes straight to the registration-failed tooltip.
        /// _isAudioDeviceAvailable above is the availability input that UpdateAudioButtonState
        /// combines with recording and GIF state.
        /// </summary>
        private bool _audioRegistrationAttempted = false;

        public VideoCaptureToolWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false; the static callback forwards old and new values to the instance
        /// handler below.
        /// </summary>
        public static readonly DependencyProperty IsMenuCollapsedProperty = DependencyProperty.Register(nameof(IsMenuCollapsed), typeof(bool), typeof(VideoCaptureToolWindow), new FrameworkPropertyMetadata(false, OnIsMenuCollapsed));

        public bool IsMenuCollapsed
        {
            get { return (bool)GetValue(IsMenuCollapsedProperty); }
            set { SetValue(IsMenuCollapsedProperty, value); }
        }

        private static void OnIsMenuCollapsed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoCaptureToolWindow view = d as VideoCaptureToolWindow;
            if (view != null)
            {
                var newValue = (bool)e.NewValue;
                var oldValue = (bool)e.OldValue;
                view.OnIsMenuCollapsed(newValue, oldValue);
            }
        }

        /// <summary>
        /// Only spHideMenu reacts: true collapses it and false shows it again.
        /// </summary>
        protected void OnIsMenuCollapsed(bool newValue, bool oldValue)
        {
            if (newValue == true)
            {
                spHideMenu.Visibility = Visibility.Collapsed;
            }
            else
            {
                spHideMenu.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Defaults to false. OnIsRecordingChanged writes the value into the view model, and
        /// Vm_PropertyChanged copies it back only when the two differ, so the echo stops after one
        /// round.
        /// </summary>
        public static readonly DependencyProperty IsRecordingProperty = DependencyProperty.Register(nameof(IsRecording), typeof(bool), typeof(VideoCaptureToolWindow), new FrameworkPropertyMetadata(false, OnIsRecordingChanged));

        public bool IsRecording
        {
            get { return (bool)GetValue(IsRecordingProperty); }
            set { SetValue(IsRecordingProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string; it is set from VideoOption.MicDeviceName only when that
        /// name is non-empty, and by the microphone menu handler.
        /// </summary>
        public static readonly DependencyProperty SelectedMicProperty = DependencyProperty.Register("SelectedMic", typeof(string), typeof(VideoCaptureToolWindow), new FrameworkPropertyMetadata(""));

        public string SelectedMic
        {
            get { return (string)GetValue(SelectedMicProperty); }
            set { SetValue(SelectedMicProperty, value); }
        }

        private static void OnIsRecordingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoCaptureToolWindow view = d as VideoCaptureToolWindow;
            if (view != null)
            {
                var newValue = (bool)e.NewValue;
                var oldValue = (bool)e.OldValue;
                view.OnIsRecordingChanged(newValue, oldValue);
            }
        }

        /// <summary>
        /// Expects DataContext to be a CaptureVideoViewModel. Starting a recording disables all six
        /// option controls. Stopping re-enables the mouse, format and size buttons, leaves the
        /// audio button to UpdateAudioButtonState, and gates microphone and quality on the format.
        /// </summary>
        protected void OnIsRecordingChanged(bool newValue, bool oldValue)
        {
            var viewModel = DataContext as CaptureVideoViewModel;

            viewModel.IsRecording = newValue;
            if (newValue)
            {
                tgbIsMouse.IsEnabled = false;
                tbRecordingFormat.IsEnabled = false;
                tbAudioDevice.IsEnabled = false;
                tbMicDevice.IsEnabled = false;
                tbQuailty.IsEnabled = false;
                tbSize.IsEnabled = false;
            }
            else
            {
                tgbIsMouse.IsEnabled = true;
                tbRecordingFormat.IsEnabled = true;

                // Record 시작 시 tbAudioDevice가 disable되므로 IsEnabled 명시적 설정
                UpdateAudioButtonState();

                // GIF 모드에서는 Mic/Quality disable
                var isGif = CaptureService.Instance.VideoOption.RecordingFormat == EnumRecordingFormat.GIF;
                // For example, if the format is GIF when recording stops, the microphone and
                // quality buttons stay disabled while the size button is enabled.
                tbMicDevice.IsEnabled = !isGif;
                tbQuailty.IsEnabled = !isGif;
                tbSize.IsEnabled = true;
            }
        }

        /// <summary>
        /// InitControl runs first, so the menus and the audio setup are started before the view
        /// model subscriptions and the first tooltip refresh.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitControl();

            // CaptureVideoViewModel.IsRecording 변경을 직접 감시하여 창의 IsRecording과 동기화한다.
            var vm = DataContext as CaptureVideoViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += Vm_PropertyChanged;
                // Both subscriptions are removed on Closed, so neither the view model nor the
                // SettingMng singleton keeps calling into a closed window.
                this.Closed += (s, args) => vm.PropertyChanged -= Vm_PropertyChanged;

                // 초기 툴팁 강제 갱신
                vm.UpdateRecordingHotkeyTooltip();

                // SettingMng.Setting 변경 감지 —
                // 캡처 오버레이가 열린 상태에서 사용자가 새 hotkey를 등록할 수 있어 필요.
                System.ComponentModel.PropertyChangedEventHandler settingMngHandler = (s, args) =>
                {
                    // Only a change to the Setting property refreshes the hotkey tooltip; all
                    // other property names are ignored.
                    if (args.PropertyName == nameof(ezCapture.Service.SettingMng.Setting))
                        vm.UpdateRecordingHotkeyTooltip();
                };
                ezCapture.Service.SettingMng.Instance.PropertyChanged += settingMngHandler;
                this.Closed += (s, args) =>
                    ezCapture.Service.SettingMng.Instance.PropertyChanged -= settingMngHandler;
            }
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsRecording is mirrored; every other view model property change returns here.
            if (e.PropertyName != nameof(CaptureVideoViewModel.IsRecording)) return;
            var vm = sender as CaptureVideoViewModel;
            if (vm == null) return;
            if (this.IsRecording != vm.IsRecording)
                this.IsRecording = vm.IsRecording;
        }

        private void InitControl()
        {
            // Each menu lists every value of its enum, in declaration order.
            quailtyItemsControl.ItemsSource = Enum.GetValues(typeof(EnumMp4Quality)).Cast<EnumMp4Quality>().ToList();
            recordingFormatItemsControl.ItemsSource = Enum.GetValues(typeof(EnumRecordingFormat)).Cast<EnumRecordingFormat>().ToList();

            // Template entries hold physical pixel sizes. BtnSize_Click divides them by DpiFactor,
            // so 1920x1080 at a DpiFactor of 1.5 becomes a 1280x720 capture area.
            size_PresetMenuItem_.ItemsSource = new ObservableCollection<VideoSizeContext>()
            {
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "320x240", Width=320, Height=240 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "480x268", Width=480, Height=268 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "480x360", Width=480, Height=360 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "640x360", Width=640, Height=360 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "640x480", Width=640, Height=480 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "848x480", Width=848, Height=480 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "1024x768", Width=1024, Height=768 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "1280x720", Width=1280, Height=720 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "1920x1080", Width=1920, Height=1080 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "608x1080", Width=608, Height=1080 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Template, Name = "720x1280", Width=720, Height=1280 }
            };
            // Ratio entries keep the ratio terms in Width and Height. BtnSize_Click uses them to
            // derive a new height from the current width.
            size_RatioMenuItem_.ItemsSource = new ObservableCollection<VideoSizeContext>()
            {
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "1:1", Width=1, Height=1 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "3:1", Width=3, Height=1 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "3:2", Width=3, Height=2 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "4:3", Width=4, Height=3 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "16:9", Width=16, Height=9 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "16:10", Width=16, Height=10 },
                new VideoSizeContext {SizeType = EnumVideoSizeSettingType.Ratio, Name = "21:9", Width=21, Height=9 },
            };

            var viewModel = DataContext as CaptureVideoViewModel;
            // With preloaded devices the list is applied without another query to the service;
            // otherwise InitializeAudioDevicesAsync queries it. Both async paths are discarded
            // with _, so InitControl returns before they finish.
            if (viewModel?.PreloadedAudioDevices != null)
            {
                // Use preloaded audio device data (no additional IPC)
                viewModel.ApplyAudioDevices(viewModel.PreloadedAudioDevices);
                micDeviceItemsControl.ItemsSource = viewModel.MicDevices;

                // An empty saved microphone name leaves SelectedMic at its current value.
                if (!string.IsNullOrEmpty(CaptureService.Instance.VideoOption.MicDeviceName))
                    SelectedMic = CaptureService.Instance.VideoOption.MicDeviceName;

                if (viewModel.CanAudioRecord)
                    EnableAudioButton();
                else
                    _ = HandleAudioDeviceUnavailableAsync();
            }
            else
            {
                // Fallback: existing behavior (no preloaded data)
                _ = InitializeAudioDevicesAsync();
            }

            // This runs synchronously, before the async audio paths above may finish, so those
            // paths can still change the audio button later through UpdateAudioButtonState.
            ApplyGifStateToControl();
        }

        /// <summary>
        /// Async void event handler; only InvalidOperationException is caught and ignored, and any
        /// other exception propagates.
        /// </summary>
        private async void VideoTool_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                // Converts the capture area's physical top-left into this window's DIP position.
                InitLocation();

                // DPI strategy: use the currently assigned monitor
                // No cross-monitor movement; MovePosition handles boundary clamping
                InitLocation();

                // Fills the monitor size menu and stores the desktop bounds before the window
                // becomes visible.
                GetMonitorData();
                // The window is shown and activated only after it has been positioned.
                Visibility = Visibility.Visible;
                Activate();
            }
            catch (InvalidOperationException) { }
        }


        /// <summary>
        /// Example: CaptureLeft 300 at PixelsPerDip 1.5 gives 300 / 1.5 = 200, rounded and cast to
        /// int, minus 5, so Left = 195.
        /// </summary>
        private void InitLocation()
        {
            var vm = DataContext as CaptureVideoViewModel;
            // DIP = physical pixel / DPI scale - 5 compensation
            // WPF 창 위치는 DIP 좌표계이므로 물리 픽셀 값을 DPI로 나눠서 변환
            Left = (int)Math.Round(vm.CaptureProperty.CaptureLeft / VisualTreeHelper.GetDpi(this).PixelsPerDip) - 5;
            Top = (int)Math.Round(vm.CaptureProperty.CaptureTop / VisualTreeHelper.GetDpi(this).PixelsPerDip) - 5;
        }
        /// <summary>
        /// Builds one monitor menu entry per screen and the bounding box of all screens in physical
        /// pixels. The min values start at 0 and the max values start at 0, so the stored box
        /// always includes the origin. Example: screens at (0,0,1920x1080) and (-1280,0,1280x1024)
        /// give left -1280, top 0, right 1920, bottom 1080.
        /// </summary>
        private void GetMonitorData()
        {
            var monitorList = new ObservableCollection<VideoSizeContext>();
            // The collection is bound before it is filled; ObservableCollection reports each Add
            // to the menu.
            size_MonitorMenuItem.ItemsSource = monitorList;

            int minLeft = 0;
            int minTop = 0;
            int maxHeight = 0;
            int maxWidth = 0;

            WinFormsScreen[] screens = WinFormsScreen.AllScreens;

            // The count is read from AllScreens again, but every element is taken from the screens
            // array cached above.
            for (int i = 0; i < WinFormsScreen.AllScreens.Count(); i++)
            {
                if (screens[i].Bounds.Left < minLeft)
                {
                    minLeft = screens[i].Bounds.Left;
                }
                if (screens[i].Bounds.Top < minTop)
                {
                    minTop = screens[i].Bounds.Top;
                }
                // The right and bottom values are edge coordinates (Left + Width, Top + Height),
                // not widths or heights.
                if (screens[i].Bounds.Left + screens[i].Bounds.Width > maxWidth)
                {
                    //최외각 스크린의 x좌표 + width = maxwidth;
                    maxWidth = screens[i].Bounds.Left + screens[i].Bounds.Width;
                }
                if (screens[i].Bounds.Top + screens[i].Bounds.Height > maxHeight)
                {
                    //최외각 스크린의 y좌표 + height = maxheight;
                    maxHeight = screens[i].Bounds.Top + screens[i].Bounds.Height;
                }

                // Monitor entries keep physical bounds and position; BtnSize_Click converts the
                // position to window coordinates and divides the size by DpiFactor.
                monitorList.Add(new VideoSizeContext { SizeType = EnumVideoSizeSettingType.Monitor, Name = ScreenInterrogatory.DeviceFriendlyName(screens[i]), Width = screens[i].Bounds.Width, Height = screens[i].Bounds.Height, Left = screens[i].Bounds.Left, Top = screens[i].Bounds.Top });
            }

            // These four bounds are written into the shared VideoOption.
            CaptureService.Instance.VideoOption.MonitorAreaLeft = minLeft;
            CaptureService.Instance.VideoOption.MonitorAreaTop = minTop;
            CaptureService.Instance.VideoOption.MonitorAreaRight = maxWidth;
            CaptureService.Instance.VideoOption.MonitorAreaBottom = maxHeight;
        }

        /// <summary>
        /// Menu items whose Tag is not an EnumRecordingFormat are ignored. A valid choice is
        /// stored, the GIF-dependent buttons are re-evaluated, and the format menu's toggle is
        /// unchecked.
        /// </summary>
        private void BtnRecodingFormat_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;

            EnumRecordingFormat selectedItem;
            object tag = mi.Tag;
            if (tag is EnumRecordingFormat)
                selectedItem = (EnumRecordingFormat)tag;
            else return;

            CaptureService.Instance.VideoOption.RecordingFormat = selectedItem;
            ApplyGifStateToControl();
            this.tbRecordingFormat.IsChecked = false;
        }

        /// <summary>
        /// Recording 포맷에 따라 Mic / Quality 버튼의 Enable 상태를 설정한다.
        /// </summary>
        private void ApplyGifStateToControl()
        {
            var isGif = CaptureService.Instance.VideoOption.RecordingFormat == EnumRecordingFormat.GIF;
            tbMicDevice.IsEnabled = !isGif;
            tbQuailty.IsEnabled = !isGif;
            // 녹화 중이거나 GIF이면 audio disable
            UpdateAudioButtonState();
        }
        /// <summary>
        /// Stores the tagged EnumMp4Quality and unchecks the quality toggle; items with any other
        /// Tag are ignored.
        /// </summary>
        private void BtnQuailty_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;

            EnumMp4Quality selectedItem;
            object tag = mi.Tag;
            if (tag is EnumMp4Quality)
                selectedItem = (EnumMp4Quality)tag;
            else return;

            CaptureService.Instance.VideoOption.QualityMp4 = selectedItem;
            this.tbQuailty.IsChecked = false;
        }

        /// <summary>
        /// Stores the tagged frame setting; unlike the other menu handlers it does not uncheck any
        /// toggle.
        /// </summary>
        private void BtnFrame_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;

            EnumMp4OutputFrame selectedItem;
            object tag = mi.Tag;
            if (tag is EnumMp4OutputFrame)
                selectedItem = (EnumMp4OutputFrame)tag;
            else return;

            CaptureService.Instance.VideoOption.OutputFrameMp4 = selectedItem;
        }

        /// <summary>
        /// Expects DataContext to be a CaptureVideoViewModel. When the query yields no list, the
        /// view model's devices are cleared with null and the audio button is disabled with the
        /// generic tooltip. Otherwise CanAudioRecord decides between enabling the button and
        /// running the diagnosis.
        /// </summary>
        private async Task InitializeAudioDevicesAsync()
        {
            var vm = DataContext as CaptureVideoViewModel;

            if (!await TryGetAudioDeviceAsync())
            {
                vm.ApplyAudioDevices(null);
                DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_Unavailable"));
                return;
            }

            if (vm.CanAudioRecord)
                EnableAudioButton();
            else
                await HandleAudioDeviceUnavailableAsync();
        }

        /// <summary>
        /// Returns false only when the service returns null. On success it applies the list, binds
        /// the microphone menu to vm.MicDevices and restores a non-empty saved microphone name.
        /// </summary>
        private async Task<bool> TryGetAudioDeviceAsync()
        {
            var audioList = await CaptureService.Instance.GetAudioDevice();
            if (audioList == null)
                return false;

            var vm = DataContext as CaptureVideoViewModel;
            vm.ApplyAudioDevices(audioList);
            micDeviceItemsControl.ItemsSource = vm.MicDevices;

            if (!string.IsNullOrEmpty(CaptureService.Instance.VideoOption.MicDeviceName))
                SelectedMic = CaptureService.Instance.VideoOption.MicDeviceName;

            return true;
        }

        /// <summary>
        /// The menu Header text is the device name. Checking an item stores that name and
        /// unchecking stores an empty string, so IsMic is true only while a name is set; for
        /// example, unchecking the active microphone turns IsMic off.
        /// </summary>
        private void BtnAudioDeviceItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;

            string value = mi.Header.ToString();
            if (mi.IsChecked)
                SelectedMic = CaptureService.Instance.VideoOption.MicDeviceName = value;
            else
                SelectedMic = CaptureService.Instance.VideoOption.MicDeviceName = string.Empty;

            CaptureService.Instance.VideoOption.IsMic = !string.IsNullOrEmpty(CaptureService.Instance.VideoOption.MicDeviceName);
        }

        /// <summary>
        /// Converts the entry's stored screen point to vm.GetWindow coordinates; only the Monitor
        /// case uses the result.
        /// </summary>
        private void BtnSize_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;

            var sizeContext = mi.DataContext as VideoSizeContext;
            if (sizeContext == null) return;

            var vm = DataContext as CaptureVideoViewModel;

            var windowPos = vm.GetWindow.PointFromScreen(new Point(sizeContext.Left, sizeContext.Top));

            switch (sizeContext.SizeType)
            {
                case EnumVideoSizeSettingType.Monitor:
                    vm.CaptureAreaLeft = windowPos.X;
                    vm.CaptureAreaTop = windowPos.Y;
                    // Example: a monitor 2560 pixels wide at DpiFactor 1.25 gives a width of 2048.
                    vm.CaptureAreaWidth = Math.Round((double)sizeContext.Width / vm.DpiFactor);
                    vm.CaptureAreaHeight = Math.Round((double)sizeContext.Height / vm.DpiFactor);
                    break;
                case EnumVideoSizeSettingType.Template:
                    vm.CaptureAreaWidth = Math.Round((double)sizeContext.Width / vm.DpiFactor);
                    vm.CaptureAreaHeight = Math.Round((double)sizeContext.Height / vm.DpiFactor);
                    break;
                case EnumVideoSizeSettingType.Ratio:
                    // Keeps the current width and derives the height. Example: width 800 with 16:9
                    // gives a unit of 800 / 16 = 50 and a height of 50 * 9 = 450.
                    double unit = vm.CaptureAreaWidth / sizeContext.Width;
                    vm.CaptureAreaHeight = Math.Round(unit * sizeContext.Height);
                    break;
                case EnumVideoSizeSettingType.DirectlySpecify:
                    var window = new SelectVideoSize_DirectlySpecifyWindow
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    // The dialog shows physical pixels. Example: an 800-wide area at DpiFactor 1.5
                    // shows 1200, and on OK the entered values are divided back by DpiFactor.
                    window.tbAreaWidth.Text = ((int)Math.Round(vm.CaptureAreaWidth * vm.DpiFactor)).ToString();
                    window.tbAreaHeight.Text = ((int)Math.Round(vm.CaptureAreaHeight * vm.DpiFactor)).ToString();
                    if (window.ShowDialog() == true)
                    {
                        double width = Math.Round(int.Parse(window.tbAreaWidth.Text) / vm.DpiFactor);
                        double height = Math.Round(int.Parse(window.tbAreaHeight.Text) / vm.DpiFactor);
                        vm.CaptureAreaWidth = width;
                        vm.CaptureAreaHeight = height;
                    }
                    break;
                case EnumVideoSizeSettingType.None:
                    break;
                default:
                    break;
            }

            // The size menu's toggle is unchecked after every case, including None and default.
            this.tbSize.IsChecked = false;
        }

        /// <summary>
        /// Cancels through the Owner window's view model, not this window's DataContext.
        /// </summary>
        private void BaseTitleBarControl_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            var viewmodel = (Owner.DataContext as CaptureVideoViewModel);
            viewmodel.Cancel();
        }

        /// <summary>
        /// Falls back to not recording when DataContext is not a CaptureVideoViewModel. Example: a
        /// device is available, nothing is recording, but the format is GIF, so the button stays
        /// disabled.
        /// </summary>
        private void UpdateAudioButtonState()
        {
            bool isRecording = (DataContext as CaptureVideoViewModel)?.IsRecording ?? false;
            bool isGif = CaptureService.Instance.VideoOption.RecordingFormat == EnumRecordingFormat.GIF;
            tbAudioDevice.IsEnabled = _isAudioDeviceAvailable && !isRecording && !isGif;
        }

        /// <summary>
        /// Sets the availability flag and the normal tooltip; it does not check the toggle itself.
        /// </summary>
        private void EnableAudioButton()
        {
            _isAudioDeviceAvailable = true;
            tbAudioDevice.ToolTip = CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_ToolTip_Sound");
            UpdateAudioButtonState();
        }

        /// <summary>
        /// Besides clearing availability, this unchecks the toggle and clears VideoOption.IsAudio,
        /// so the audio setting is off whenever the button is disabled for a reason.
        /// </summary>
        private void DisableAudioButton(string tooltip)
        {
            _isAudioDeviceAvailable = false;
            tbAudioDevice.IsChecked = false;
            CaptureService.Instance.VideoOption.IsAudio = false;
            tbAudioDevice.ToolTip = tooltip;
            UpdateAudioButtonState();
        }

        /// <summary>
        /// Checks causes in a fixed order: DLL file present, DLL registered (one registration
        /// attempt, then a retry of the device query), active render device, and otherwise a
        /// generic message. Every branch ends in DisableAudioButton except a successful retry, and
        /// any exception also ends with the generic tooltip.
        /// </summary>
        private async Task HandleAudioDeviceUnavailableAsync()
        {
            try
            {
                // The DLL is expected under Global.Instance.LocalPath in dll\x64.
                var dllPath = Global.Instance.LocalPath + "\\dll\\x64\\audio_sniffer-x64.dll";
                if (!System.IO.File.Exists(dllPath))
                {
                    DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_DllNotFound"));
                    return;
                }

                if (!UtilMng.Instance.IsAudioSnifferRegistered())
                {
                    if (_audioRegistrationAttempted)
                    {
                        DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_DllRegFailed"));
                        return;
                    }

                    // The flag is set before RegisterDll, so even a registration that throws is
                    // not attempted a second time.
                    _audioRegistrationAttempted = true;
                    UtilMng.Instance.RegisterDll(dllPath);

                    // Re-check after registration
                    if (UtilMng.Instance.IsAudioSnifferRegistered())
                    {
                        // Registration succeeded — retry audio device query
                        await RetryAudioQueryAsync();
                        return;
                    }

                    DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_DllRegFailed"));
                    return;
                }

                if (!UtilMng.Instance.HasActiveRenderDevice())
                {
                    DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_NoRenderDevice"));
                    return;
                }

                DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_Unavailable"));
            }
            catch (Exception)
            {
                DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_Unavailable"));
            }
        }

        /// <summary>
        /// Expects DataContext to be a CaptureVideoViewModel. After a successful registration it
        /// queries the devices again. If recording is still impossible it re-enters the diagnosis,
        /// which cannot register again, so the two methods do not loop.
        /// </summary>
        private async Task RetryAudioQueryAsync()
        {
            if (!await TryGetAudioDeviceAsync())
            {
                DisableAudioButton(CoreLanguageManager.Instance.GetLocalizedString("RecordingTool_Audio_Unavailable"));
                return;
            }

            var vm = DataContext as CaptureVideoViewModel;
            if (vm.CanAudioRecord)
                EnableAudioButton();
            else
                await HandleAudioDeviceUnavailableAsync();
        }

        /// <summary>
        /// Expects the sender to be an ImageToggleButton. Checks that arrive before the view model
        /// reports AudioDeviceInitialized are left as they are.
        /// </summary>
        private void tbAudioDevice_Checked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as CaptureVideoViewModel;
            if (vm == null) return;

            // Setting 복원으로 IsChecked=true가 발생할 때는 무시
            if (!vm.AudioDeviceInitialized) return;

            // Reverts the check when recording audio is impossible or no audio device name is
            // stored in VideoOption.
            if (!vm.CanAudioRecord || string.IsNullOrEmpty(CaptureService.Instance.VideoOption.AudioDeviceName))
            {
                (sender as ImageToggleButton).IsChecked = false;
            }
        }
    }
}
