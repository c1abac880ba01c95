using CommunityToolkit.Mvvm.ComponentModel;

namespace ezCapture.DataContext
{
    /// <summary>
    /// 동영상 녹화 옵션. 녹화 툴 창에 바인딩되는 RecordingFormat, QualityMp4, IsAudio, ShowMouse 만
    /// 변경 알림을 보냅니다. 영역 값은 물리 픽셀입니다.
    /// </summary>
    public partial class VideoOption : ObservableObject
    {
        #region 형식 / 화질
        [ObservableProperty]
        private EnumRecordingFormat recordingFormat;

        [ObservableProperty]
        private EnumMp4Quality qualityMp4;

        public EnumMp4OutputFrame OutputFrameMp4 { get; set; }
        #endregion

        #region 소리 / 마우스
        [ObservableProperty]
        private bool isAudio;

        public bool IsMic { get; set; }
        public string AudioDeviceName { get; set; }
        public string MicDeviceName { get; set; }

        [ObservableProperty]
        private bool showMouse;
        #endregion

        #region 녹화 영역
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// 모든 모니터를 감싸는 영역 (Right, Bottom 은 오른쪽/아래 끝 좌표)
        /// </summary>
        public int MonitorAreaLeft { get; set; }
        public int MonitorAreaTop { get; set; }
        public int MonitorAreaRight { get; set; }
        public int MonitorAreaBottom { get; set; }
        #endregion

        /// <summary>
        /// 녹화 시작 시점의 값을 고정하기 위한 복사본. 구독자(PropertyChanged)는 복사하지 않습니다.
        /// </summary>
        public VideoOption DeepCopy()
        {
            return new VideoOption
            {
                RecordingFormat = RecordingFormat,
                QualityMp4 = QualityMp4,
                OutputFrameMp4 = OutputFrameMp4,
                IsAudio = IsAudio,
                IsMic = IsMic,
                AudioDeviceName = AudioDeviceName,
                MicDeviceName = MicDeviceName,
                ShowMouse = ShowMouse,
                Left = Left,
                Top = Top,
                Width = Width,
                Height = Height,
                MonitorAreaLeft = MonitorAreaLeft,
                MonitorAreaTop = MonitorAreaTop,
                MonitorAreaRight = MonitorAreaRight,
                MonitorAreaBottom = MonitorAreaBottom,
            };
        }
    }
}
