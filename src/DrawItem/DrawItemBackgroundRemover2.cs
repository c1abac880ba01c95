using ezCapture.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// 배경 제거(자유 곡선): 끄는 동안의 점이 도형이 됩니다. 왼쪽 버튼이면 도형 밖,
    /// 오른쪽 버튼이면 도형 안이 투명해집니다. The rest is DrawItemBackgroundRemover's.
    /// </summary>
    public class DrawItemBackgroundRemover2 : DrawItemBackgroundRemover
    {
        public MouseButton MouseButton { get; }

        public DrawItemBackgroundRemover2(Point point, Canvas canvas, CaptureViewerViewModel _vm, MouseButton mouseButton)
            : base(point, canvas, _vm)
        {
            MouseButton = mouseButton;
            removeInside = mouseButton == MouseButton.Right;
        }
    }
}
