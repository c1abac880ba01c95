/*
 * Base view model for the capture overlay window, which is sized to cover the whole virtual
 * screen. SetWindow attaches the window and hides it with zero opacity. After the content renders,
 * SetCaptureWindowBound reads the monitors, the window's DPI and the virtual-screen metrics, then
 * writes the window's size and position into CaptureProperty, and the window is shown. Window
 * events arrive through commands, and the size, DPI and layout commands recompute the bounds.
 * Title follows the capture type and the current language. Capture and Cancel both call Dispose,
 * which unhooks handlers and clears the command bindings, and then raise ExecuteCapture or
 * CancelCapture.
 */
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service;
using Fenravik.Core.Wpf.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System;
using Fenravik.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Xaml.Behaviors;

namespace ezCapture.ViewModel
{
    public class BaseCaptureViewModel : ObservableObject, IDisposable
    {
        public CaptureControlContext CaptureProperty
        {
            get => captureProperty;
            set => SetProperty(ref captureProperty, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public Visibility WindowVisible
        {
            get => windowVisible;
            set => SetProperty(ref windowVisible, value);
        }

        private CaptureControlContext captureProperty = new();
        private string _title = string.Empty;
        private Visibility windowVisible = Visibility.Collapsed;
        private Window window;
        public Window GetWindow { get => this.window; }
        public virtual void SetWindow(Window wd)
        {
            window = wd;
            CaptureProperty.window = wd;
            // The window stays invisible until ContentRenderedWindow has positioned it and sets
            // the opacity back to 1.
            window.Opacity = 0;
        }

        /// <summary>
        /// SetCaptureWindowBound overwrites both values: Dpi with the primary-to-current scale
        /// ratio and DpiFactor with the window's PixelsPerDip.
        /// </summary>
        public float Dpi = 1;
        public float DpiFactor = 1;

        private double sizeInfoLocationLeft;
        private double sizeInfoLocationTop;
        public double SizeInfoLocationLeft
        {
            get => sizeInfoLocationLeft;
            set => SetProperty(ref sizeInfoLocationLeft, value);
        }
        public double SizeInfoLocationTop
        {
            get => sizeInfoLocationTop;
            set => SetProperty(ref sizeInfoLocationTop, value);
        }

        public event EventHandler<EventArgs> ExecuteCapture;
        public event EventHandler CancelCapture;

        /// <summary>
        /// PointFromScreen needs the window to be connected to a PresentationSource, so callers
        /// check this first.
        /// </summary>
        protected bool IsWindowAttached =>
            GetWindow != null && PresentationSource.FromVisual(GetWindow) != null;

        /// <summary>
        /// Returns a point offset from the primary monitor's top-left corner, in window
        /// coordinates. For example, a window whose left edge is at screen x -1920 at scale 1 maps
        /// the primary origin to (1920, 0), so the result is (2120, 200). It falls back to (offset,
        /// offset) when the window is not attached or primaryMonitor has not been set yet.
        /// </summary>
        protected Point GetDefaultCapturePosition(int offset = 200)
        {
            if (!IsWindowAttached)
            {
                return new Point(offset, offset);
            }

            if (primaryMonitor == null)
            {
                return new Point(offset, offset);
            }

            var Pnt = GetWindow.PointFromScreen(new Point(primaryMonitor.Bounds.X, primaryMonitor.Bounds.Y));
            return new Point(Pnt.X + offset, Pnt.Y + offset);
        }

        public BaseCaptureViewModel()
        {
            // In the designer the constructor stops here, so the commands stay null and no monitor
            // queries or handlers run.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            LoadedCommand = new RelayCommand(LoadedWindow);
            ActivatedCommand = new RelayCommand(ActivatedWindow);
            ContentRenderedCommand = new RelayCommand(ContentRenderedWindow);
            ClosingCommand = new RelayCommand(ClosingWindow);
            SizeChangedCommand = new RelayCommand(SizeChangedWindow);
            DpiChangedCommand = new RelayCommand(DpiChangedWindow);
            LayoutUpdatedCommand = new RelayCommand(LayoutUpdatedWindow);
            SetCaptureWindowBoundCommand = new RelayCommand(SetCaptureWindowBound);

            // Loads the monitors once so the list is filled before the first bounds calculation.
            // SetCaptureWindowBound reloads it.
            Monitors = UtilMng.Instance.GetMonitorsWithScaling();

            CaptureProperty.PropertyChanged += OnCapturePropertyChanged;
            // The weak event manager listens only for the "LocalizedChanged" property name.
            // Dispose removes this handler.
            PropertyChangedEventManager.AddHandler(CoreLanguageManager.Instance, OnLocalizedChanged, "LocalizedChanged");

            RefreshTitle();
        }

        private void OnCapturePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CaptureProperty.CaptureType))
            {
                RefreshTitle();
            }
        }

        private void OnLocalizedChanged(object? sender, PropertyChangedEventArgs e)
        {
            RefreshTitle();
        }

        /// <summary>
        /// For any type other than None, the title comes from a resource key built from the enum
        /// member's name.
        /// </summary>
        private void RefreshTitle()
        {
            if (CaptureProperty.CaptureType == EnumCaptureType.None)
            {
                Title = string.Empty;
                return;
            }

            Title = CoreLanguageManager.Instance.GetLocalizedString($"EnumCaptureType_{CaptureProperty.CaptureType}");
        }

        public ICommand SetCaptureWindowBoundCommand { get; private set; }
        private Rect _lastLayoutBounds;
        /// <summary>
        /// LayoutUpdated fires often, so the method returns early while the window's descendant
        /// bounds match the last run. Callers that must force a recalculation first reset
        /// _lastLayoutBounds to a zero Rect.
        /// </summary>
        protected virtual void SetCaptureWindowBound()
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(window);
            if (_lastLayoutBounds.Equals(bounds))
            {
                return;
            }
            // 설정 값 업데이트 시 UI 길이 반영
            _lastLayoutBounds = bounds;

            Monitors = UtilMng.Instance.GetMonitorsWithScaling();

            primaryMonitor = Monitors.Where(s => s.IsPrimary == true).FirstOrDefault();
            var curScreen = UtilMng.Instance.GetCurrentScreen(window);
            // The current monitor is matched by the device name of the screen that holds the
            // window; the result is null when no monitor matches.
            currentMonitor = Monitors.Where(m => m.Screen.DeviceName == curScreen?.DeviceName).FirstOrDefault();
            var currentDpi = VisualTreeHelper.GetDpi(window).PixelsPerDip;

            // The scale is the primary monitor's ScaleFactor divided by the window's PixelsPerDip.
            // Each metric below is multiplied by the scale and divided by ScaleFactor, which
            // reduces to metric / PixelsPerDip. For example, a virtual width of 3840 px,
            // ScaleFactor 1.5 and PixelsPerDip 1.5 give scale 1 and width 2560.
            var scale = (float)(primaryMonitor.ScaleFactor / currentDpi);
            if (scale == 0) scale = 1; // 0 일경우 나누기 에러
            var width = (int)(Win32Api.GetSystemMetrics((int)EnumWin32ApiSystemMetricsType.VIRTUALSCREENWIDTH) * scale / primaryMonitor.ScaleFactor);
            var height = (int)(Win32Api.GetSystemMetrics((int)EnumWin32ApiSystemMetricsType.VIRTUALSCREENHEIGHT) * scale / primaryMonitor.ScaleFactor);
            // Each window property is written only when its value differs, so repeated layout
            // passes do not cause redundant assignments.
            if (height != CaptureProperty.WindowHeight)
                CaptureProperty.WindowHeight = height;
            if (width != CaptureProperty.WindowWidth)
                CaptureProperty.WindowWidth = width;

            var left = (int)(Win32Api.GetSystemMetrics((int)EnumWin32ApiSystemMetricsType.XVIRTUALSCREEN) * scale / primaryMonitor.ScaleFactor);
            var top = (int)(Win32Api.GetSystemMetrics((int)EnumWin32ApiSystemMetricsType.YVIRTUALSCREEN) * scale / primaryMonitor.ScaleFactor);
            if (left != CaptureProperty.WindowLeft)
                CaptureProperty.WindowLeft = left;
            if (top != CaptureProperty.WindowTop)
                CaptureProperty.WindowTop = top;

            Dpi = scale;
            DpiFactor = (float)currentDpi;

            // MinSizeDIP is derived from DpiFactor, which has no notifying setter, so the change
            // is announced here by hand.
            OnPropertyChanged(nameof(MinSizeDIP));
        }

        /// <summary>
        /// Converts 10 device pixels into DIPs; for example, a DpiFactor of 1.25 gives 8. When
        /// DpiFactor is not positive, it falls back to 10.
        /// </summary>
        public double MinSizeDIP
        {
            get
            {
                if (DpiFactor > 0)
                {
                    return 10 / DpiFactor;
                }

                return 10;
            }
        }

        public List<MonitorDataContext> Monitors;
        protected MonitorDataContext currentMonitor;
        protected MonitorDataContext primaryMonitor;

        public virtual void Capture()
        {
            // Dispose runs before the event is raised, so ExecuteCapture handlers run after this
            // view model has already detached its handlers and bindings.
            Dispose();
            OnExecuteCapture(EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            Dispose();
            CancelCapture?.Invoke(this, EventArgs.Empty);
        }

        protected void OnExecuteCapture(EventArgs e)
        {
            ExecuteCapture?.Invoke(this, e);
        }

        public ICommand LoadedCommand { get; private set; }
        protected virtual void LoadedWindow() { }

        public ICommand ActivatedCommand { get; private set; }
        protected virtual void ActivatedWindow() { }
        public ICommand ContentRenderedCommand { get; private set; }
        protected virtual void ContentRenderedWindow()
        {
            // Queuing the work at Loaded priority makes it run after pending layout. The bounds
            // are reset so the recalculation cannot be skipped, and the window is shown only after
            // its bounds are set.
            GetWindow
                .Dispatcher
                .BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    _lastLayoutBounds = new Rect();
                    SetCaptureWindowBound();
                    GetWindow.Opacity = 1;
                }));
        }

        public ICommand SizeChangedCommand { get; private set; }
        protected virtual void SizeChangedWindow()
        {
            // 설정 값 업데이트 시 UI 길이 반영
            _lastLayoutBounds = new Rect();
            SetCaptureWindowBound();
        }

        public ICommand DpiChangedCommand { get; private set; }
        protected virtual void DpiChangedWindow()
        {
            // 설정 값 업데이트 시 UI 길이 반영
            _lastLayoutBounds = new Rect();
            SetCaptureWindowBound();
        }

        public ICommand LayoutUpdatedCommand { get; private set; }
        protected virtual void LayoutUpdatedWindow()
        {
            // This method does not reset _lastLayoutBounds, so it depends on the unchanged-bounds
            // check to skip most layout passes.
            SetCaptureWindowBound();
        }

        public ICommand ClosingCommand { get; private set; }
        protected virtual void ClosingWindow() 
        {
            Dispose();
        }

        /// <summary>
        /// Unhooks both change handlers. It also clears the Command binding on each
        /// InvokeCommandAction in the window's triggers, so the XAML triggers stop reaching this
        /// view model's commands.
        /// </summary>
        public virtual void Dispose()
        {
            CaptureProperty.PropertyChanged -= OnCapturePropertyChanged;
            PropertyChangedEventManager.RemoveHandler(CoreLanguageManager.Instance, OnLocalizedChanged, "LocalizedChanged");

            foreach (var item in Interaction.GetTriggers(window))
            {
                foreach (InvokeCommandAction p in item.Actions.OfType<InvokeCommandAction>())
                {
                    BindingOperations.ClearBinding(p, InvokeCommandAction.CommandProperty);
                }
            }
        }

        /// <summary>
        /// Converts a window-relative point to screen pixels; the casts truncate any fractional
        /// part toward zero.
        /// </summary>
        public System.Drawing.Point GetScreenPoint(int x, int y)
        {
            var point = GetWindow.PointToScreen(new Point(x, y));
            return new System.Drawing.Point((int)point.X, (int)point.Y);
        }
    }
}
