using System.Windows;

namespace ezCapture.View
{
    /// <summary>
    /// CaptureCustomSizeWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CaptureCustomSizeWindow : Window
    {
        /// <summary>
        /// The view model is created by the XAML DataContext during InitializeComponent; the capture
        /// strategy hands the window to it with SetWindow.
        /// </summary>
        public CaptureCustomSizeWindow()
        {
            InitializeComponent();
        }
    }
}
