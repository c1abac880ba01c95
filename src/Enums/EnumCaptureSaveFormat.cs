namespace ezCapture.Enums
{
    /// <summary>
    /// 캡처 저장 형식
    /// </summary>
    public enum EnumCaptureSaveFormat
    {
        PNG,
        JPEG,
    }
}
