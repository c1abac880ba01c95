using ezCapture.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace ezCapture.View
{
    /// <summary>
    /// 편집창. DataContext 는 CaptureViewerViewModel 이며, 캔버스의 마우스 이벤트를 현재 도구에
    /// 넘깁니다.
    /// </summary>
    public partial class CaptureViewerWindow : Window
    {
        /// <summary>
        /// This is null when DataContext is not a CaptureViewerViewModel, and the handlers below
        /// assume it is set.
        /// </summary>
        private CaptureViewerViewModel Vm => DataContext as CaptureViewerViewModel;

        public CaptureViewerWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // AttachCanvas also selects the pen, so no tool exists before Loaded.
            Vm.AttachCanvas(canvas);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Cancels any unfinished mark and saves the tool settings.
            Vm.Close();
        }

        #region Canvas mouse → current tool

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DrawFunction is null before Loaded, so mouse events are ignored until then.
            Vm.DrawFunction?.DIMouseDown(sender, e);
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Vm.DrawFunction?.DIMouseMove(sender, e);
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Vm.DrawFunction?.DIMouseUp(sender, e);
        }

        #endregion
    }
}
