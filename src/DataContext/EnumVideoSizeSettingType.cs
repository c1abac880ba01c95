namespace ezCapture.DataContext
{
    /// <summary>
    /// 녹화 영역 크기 지정 방식
    /// </summary>
    public enum EnumVideoSizeSettingType
    {
        None,
        Monitor,
        Template,
        Ratio,
        DirectlySpecify,
    }
}
