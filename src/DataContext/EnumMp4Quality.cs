namespace ezCapture.DataContext
{
    /// <summary>
    /// MP4 화질. 값은 ffmpeg -q:v 값입니다 (낮을수록 좋음).
    /// </summary>
    public enum EnumMp4Quality
    {
        High = 2,
        Medium = 5,
        Low = 10,
    }
}
