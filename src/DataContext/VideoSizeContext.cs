namespace ezCapture.DataContext
{
    /// <summary>
    /// 녹화 영역 크기 메뉴 항목. Monitor 는 물리 픽셀 영역, Template 는 픽셀 크기,
    /// Ratio 는 Width:Height 비율, DirectlySpecify 는 직접 입력 창을 뜻합니다.
    /// </summary>
    public class VideoSizeContext
    {
        public EnumVideoSizeSettingType SizeType { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
    }
}
