using ezCapture.Common;
using System.Windows;

namespace ezCapture.View
{
    /// <summary>
    /// CaptureObjectWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CaptureObjectWindow : Window
    {
        /// <summary>
        /// The view model is created by the XAML DataContext during InitializeComponent; the capture
        /// strategy hands the window to it with SetWindow.
        /// </summary>
        public CaptureObjectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model takes the window under the cursor from WindowFromPoint, which would return
        /// this overlay wherever it is dimmed. WS_EX_TRANSPARENT (0x20) on the layered overlay makes
        /// that hit test pass through it; the key hook takes the clicks anyway.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = Win32Api.GetWindowHandle(this);
            int extendedStyle = Win32Api.GetWindowLong(handle, Win32Api.GWL_EXSTYLE);
            Win32Api.SetWindowLong(handle, Win32Api.GWL_EXSTYLE, extendedStyle | 0x20);
        }
    }
}
