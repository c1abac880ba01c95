using ezCapture.ViewModel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ezCapture.View
{
    /// <summary>
    /// CaptureVideoWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CaptureVideoWindow : Window
    {
        /// <summary>
        /// The view model is created by the XAML DataContext during InitializeComponent; the capture
        /// strategy hands the window to it with SetWindow.
        /// </summary>
        public CaptureVideoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves or resizes the recording area by a handle's drag; the view model's area setters turn
        /// it into the recorded pixels. A handle follows its edge, so each delta is new movement. An
        /// edge stops where the area would become narrower than MinSizeDIP, e.g. dragging the left
        /// edge of a 100-wide area 95 to the right at 8 DIP minimum moves it 92.
        /// </summary>
        private void AreaThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (DataContext is not CaptureVideoViewModel vm || e.OriginalSource is not Thumb thumb)
                return;

            string edges = (string)thumb.Tag;
            if (edges == "Move")
            {
                vm.CaptureAreaLeft += e.HorizontalChange;
                vm.CaptureAreaTop += e.VerticalChange;
                return;
            }

            double minSize = vm.MinSizeDIP;
            if (edges.Contains('L'))
            {
                double dx = Math.Min(e.HorizontalChange, vm.CaptureAreaWidth - minSize);
                vm.CaptureAreaLeft += dx;
                vm.CaptureAreaWidth -= dx;
            }
            if (edges.Contains('R'))
                vm.CaptureAreaWidth = Math.Max(vm.CaptureAreaWidth + e.HorizontalChange, minSize);
            if (edges.Contains('T'))
            {
                double dy = Math.Min(e.VerticalChange, vm.CaptureAreaHeight - minSize);
                vm.CaptureAreaTop += dy;
                vm.CaptureAreaHeight -= dy;
            }
            if (edges.Contains('B'))
                vm.CaptureAreaHeight = Math.Max(vm.CaptureAreaHeight + e.VerticalChange, minSize);
        }
    }
}
