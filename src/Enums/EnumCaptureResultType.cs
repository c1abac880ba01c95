namespace ezCapture.Enums
{
    /// <summary>
    /// 캡처 결과
    /// </summary>
    public enum EnumCaptureResultType
    {
        None,
        Canceled,
        Error,
        Success,
        Wait,
    }
}
