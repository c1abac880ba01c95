using CommunityToolkit.Mvvm.ComponentModel;
using ezCapture.Enums;
using System.Windows;

namespace ezCapture.DataContext
{
    /// <summary>
    /// 캡처 창의 상태. Capture* 는 화면 픽셀, CaptureArea* 는 캡처 창 안의 좌표(DIP)입니다.
    /// </summary>
    public partial class CaptureControlContext : ObservableObject
    {
        /// <summary>
        /// 캡처 창 (BaseCaptureViewModel.SetWindow)
        /// </summary>
        public Window window { get; set; }

        [ObservableProperty]
        private EnumCaptureType captureType;

        #region 캡처 영역 (화면 픽셀)
        [ObservableProperty]
        private int captureLeft;

        [ObservableProperty]
        private int captureTop;

        [ObservableProperty]
        private int captureWidth;

        [ObservableProperty]
        private int captureHeight;
        #endregion

        #region 캡처 영역 (창 좌표)
        [ObservableProperty]
        private double captureAreaLeft;

        [ObservableProperty]
        private double captureAreaTop;

        [ObservableProperty]
        private double captureAreaWidth;

        [ObservableProperty]
        private double captureAreaHeight;

        [ObservableProperty]
        private double captureAreaRadius;
        #endregion

        /// <summary>
        /// 커서 위치 (캡처 창 좌표, DIP). 드래그 안내 문구가 따라간다
        /// </summary>
        [ObservableProperty]
        private System.Drawing.Point mouseEffectPoint;

        #region 캡처 창 위치와 크기 (가상 화면 전체)
        [ObservableProperty]
        private double windowLeft;

        [ObservableProperty]
        private double windowTop;

        [ObservableProperty]
        private double windowWidth;

        [ObservableProperty]
        private double windowHeight;
        #endregion
    }
}
