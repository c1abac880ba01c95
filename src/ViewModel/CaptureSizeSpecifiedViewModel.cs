/*
 * Lets the user type a fixed capture rectangle in DIPs and keeps CaptureProperty's screen-pixel
 * rectangle in step with it. Every setter of CaptureAreaLeft, Top, Width and Height stores the
 * value, raises change notification and converts again through PointToScreen. When the window's
 * size changes, the last saved rectangle is restored from settings after a short delay, and a
 * default position is used when none was saved. The area moves to a default spot if the monitor
 * check fails. Capture, reached from the button command, from Enter or from the base class, writes
 * the rounded rectangle back to settings before capturing.
 */
using ezCapture.Common;
using ezCapture.Service;
using ezCapture.View;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;
using KH = ezCapture.Service.KeyHook;
using Win = System.Windows.Forms;

namespace ezCapture.ViewModel
{
    public class CaptureSizeSpecifiedViewModel : BaseCaptureViewModel
    {
        private KH.HookSubscription _subscription;

        public CaptureSizeSpecifiedViewModel()
        {
            BtnCaptureClickCommand = new RelayCommand(BtnCaptureClick);
            _subscription = KH.HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown);
        }

        private void OnHostKeyDown(object sender, Win.KeyEventArgs e)
        {
            if (e.KeyCode == Win.Keys.Escape)
            {
                e.Handled = true;
                // Escape is consumed by the hook, and the cancel runs on the UI thread.
                KH.HookHost.InvokeOnUi(() => Cancel());
            }
            else if (e.KeyCode == Win.Keys.Enter)
            {
                e.Handled = true;
                // The boxes write back on lost focus, so the focused box's typed value is written
                // back before the capture.
                KH.HookHost.InvokeOnUi(() =>
                {
                    (Keyboard.FocusedElement as System.Windows.Controls.TextBox)?.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
                    Capture();
                });
            }
        }

        private double sizeInfoControlWidth = 170;
        public double SizeInfoControlWidth
        {
            get { return sizeInfoControlWidth; }
            // The stored width is 30 more than the value assigned, so assigning 140 gives 170. No
            // change notification is raised, so bindings only see the new value when they read it
            // again.
            set { sizeInfoControlWidth = value + 30; }
        }

        public double CaptureAreaLeft
        {
            get {  return CaptureProperty.CaptureAreaLeft; }
            set { CaptureProperty.CaptureAreaLeft = value; OnPropertyChanged(); SetCaptureAreaToCapture(); }
        }

        public double CaptureAreaTop
        {
            get { return CaptureProperty.CaptureAreaTop; }
            set { CaptureProperty.CaptureAreaTop = value; OnPropertyChanged(); SetCaptureAreaToCapture(); }
        }

        /// <summary>
        /// A width below MinSizeDIP is raised to MinSizeDIP before it is stored. The notification
        /// then pushes the clamped value back to a bound box.
        /// </summary>
        public double CaptureAreaWidth
        {
            get { return CaptureProperty.CaptureAreaWidth; }
            // 선택 영역 최소값 체크
            set { CaptureProperty.CaptureAreaWidth = Math.Max(value, MinSizeDIP); OnPropertyChanged(); SetCaptureAreaToCapture(); }
        }

        /// <summary>
        /// Heights are clamped to MinSizeDIP in the same way as widths.
        /// </summary>
        public double CaptureAreaHeight
        {
            get { return CaptureProperty.CaptureAreaHeight; }
            set { CaptureProperty.CaptureAreaHeight = Math.Max(value, MinSizeDIP); OnPropertyChanged(); SetCaptureAreaToCapture(); }
        }

        private bool isFirst = true;        
        /// <summary>
        /// This stays false until LoadCaptureArea has restored the saved rectangle, so layout
        /// passes before that skip the monitor check.
        /// </summary>
        private bool isSizeChanged;
        protected override void DpiChangedWindow()
        {
            base.DpiChangedWindow();
        }

        protected override void SizeChangedWindow()
        {
            // 여기 돌면 Monitor Size Check해야 함
            base.SizeChangedWindow();
            // 창 위치가 변경되었을때 돌기 때문에 별도의 처리가 없으면, 로드할때 체크가 안됨
            LoadCaptureArea();
        }

        protected override void LayoutUpdatedWindow()
        {
            base.LayoutUpdatedWindow();
            if (isSizeChanged)
                CheckOustsideMonitor();
        }

        /// <summary>
        /// 캡쳐 확인창에서 다시 캡쳐창으로 돌아왔을 때 이전에 설정 했던 캡쳐 창의 크기와 위치를 설정해 줍니다.
        /// </summary>
        private async void LoadCaptureArea()
        {
            // Loaded에서 수행하면 pc 성능 떨어질때 활성화 되지 않아서 강제 딜레이 추가
            await Task.Delay(100);
            // Size is restored before position. Each assignment goes through the property setters,
            // so the pixel rectangle is computed again after each of the four.
            CaptureAreaHeight = SettingMng.Instance.Setting.SizeSpecifiedCaptureHeight;
            CaptureAreaWidth = SettingMng.Instance.Setting.SizeSpecifiedCaptureWidth;
            // int.MinValue in either saved coordinate means no position was stored, so both
            // coordinates come from GetDefaultCapturePosition(200) instead.
            if (SettingMng.Instance.Setting.SizeSpecifiedCaptureTop == int.MinValue
                || SettingMng.Instance.Setting.SizeSpecifiedCaptureLeft == int.MinValue)
            {
                Point po = GetDefaultCapturePosition(200);
                CaptureAreaLeft = po.X;
                CaptureAreaTop = po.Y;
            }
            else
            {
                CaptureAreaTop = SettingMng.Instance.Setting.SizeSpecifiedCaptureTop;
                CaptureAreaLeft = SettingMng.Instance.Setting.SizeSpecifiedCaptureLeft;
            }
            // Turns on the layout-time monitor check, runs it once now and only then makes the
            // window visible.
            isSizeChanged = true;
            CheckOustsideMonitor();
            WindowVisible = Visibility.Visible;
        }

        private void SetCaptureAreaToCapture()
        {
            // Converts the DIP top-left and bottom-right corners to screen pixels. With the window
            // at the screen origin and 150% scaling, an area at (10,20) sized 100x60 gives
            // CaptureLeft 15, CaptureTop 30, CaptureWidth 150 and CaptureHeight 90. The int casts
            // truncate the results.
            Point pt1 = new Point(0, 0);
            // 이거때문에 Window가 생성된 이후에 호출 해야됨
            try
            {
                pt1 = GetWindow.PointToScreen(new Point(CaptureAreaLeft, CaptureAreaTop));
            }
            catch (InvalidOperationException)
            {
                // Without a presentation source the conversion throws InvalidOperationException,
                // and the remaining pixel values are left as they were.
                return;
            }
            catch (Exception) { }

            CaptureProperty.CaptureLeft = (int)pt1.X;
            CaptureProperty.CaptureTop = (int)pt1.Y;
            Point pt2 = new Point(0, 0);
            try
            {
                pt2 = GetWindow.PointToScreen(new Point(CaptureAreaLeft + CaptureAreaWidth, CaptureAreaTop + CaptureAreaHeight));
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (Exception) { }
            CaptureProperty.CaptureWidth = (int)(pt2.X - pt1.X);
            CaptureProperty.CaptureHeight = (int)(pt2.Y - pt1.Y);
        }

        private void CheckOustsideMonitor()
        {
            // Show중일 때 Lacation 정보 유효하지 않음 : Source가 null인 경우에 유효 하지 않음 : Source가 null이라는 얘기는 Show가 아직 안됨
            if (PresentationSource.FromVisual(GetWindow) == null)
                return;
            // Tests the pixel rectangle against Monitors. When the helper returns false, the area
            // moves to GetDefaultCapturePosition(100), and those setters compute the pixel
            // rectangle again.
            if (UtilMng.Instance.CheckOustsideMonitor(CaptureProperty.CaptureLeft, CaptureProperty.CaptureTop, CaptureProperty.CaptureWidth, CaptureProperty.CaptureHeight, Monitors) == false)
            {
                Point pt = GetDefaultCapturePosition(100);
                CaptureAreaLeft = pt.X;
                CaptureAreaTop = pt.Y;
            }
        }

        public ICommand BtnCaptureClickCommand { get; }
        private void BtnCaptureClick()
        {
            Capture();
        }

        protected override void SetCaptureWindowBound()
        {
            base.SetCaptureWindowBound();
            // The window's screen placement changes the DIP-to-pixel conversion, so the pixel
            // rectangle is computed again after the base class sets the bounds.
            SetCaptureAreaToCapture();
        }

        public override void Capture()
        {
            // Values are rounded for the integer settings, so 120.6 becomes 121. They are saved
            // before base.Capture runs so that the next LoadCaptureArea restores this rectangle.
            SettingMng.Instance.Setting.SizeSpecifiedCaptureTop = (int)Math.Round(CaptureAreaTop);
            SettingMng.Instance.Setting.SizeSpecifiedCaptureLeft = (int)Math.Round(CaptureAreaLeft);
            SettingMng.Instance.Setting.SizeSpecifiedCaptureHeight = (int)Math.Round(CaptureAreaHeight);
            SettingMng.Instance.Setting.SizeSpecifiedCaptureWidth = (int)Math.Round(CaptureAreaWidth);
            SettingMng.Instance.Save();
            base.Capture();
        }

        public override void Dispose()
        {
            // The hook subscription is released before base cleanup, and the null makes a repeated
            // Dispose harmless.
            _subscription?.Dispose();
            _subscription = null;
            base.Dispose();
        }
    }
}
