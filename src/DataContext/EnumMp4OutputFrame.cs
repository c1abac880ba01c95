namespace ezCapture.DataContext
{
    /// <summary>
    /// 출력 프레임 수. 값이 ffmpeg 의 프레임 레이트입니다.
    /// </summary>
    public enum EnumMp4OutputFrame
    {
        FPS_15 = 15,
        Frame30 = 30,
    }
}
