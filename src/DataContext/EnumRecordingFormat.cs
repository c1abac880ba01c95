namespace ezCapture.DataContext
{
    /// <summary>
    /// 녹화 형식. 이름이 파일 확장자가 됩니다.
    /// </summary>
    public enum EnumRecordingFormat
    {
        MP4,
        GIF,
    }
}
