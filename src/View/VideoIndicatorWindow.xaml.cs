using System.Windows;

namespace ezCapture.View
{
    /// <summary>
    /// 오디오 장치 목록을 가져오는 동안 표시되는 진행 팝업.
    /// 열고 닫는 것과 Esc 취소는 VideoCaptureStrategy 와 CaptureVideoViewModel 의 Indicator 단계가 맡는다.
    /// </summary>
    public partial class VideoIndicatorWindow : Window
    {
        public VideoIndicatorWindow()
        {
            InitializeComponent();
        }
    }
}
