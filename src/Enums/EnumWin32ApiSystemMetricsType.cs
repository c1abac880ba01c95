namespace ezCapture.Enums
{
    /// <summary>
    /// GetSystemMetrics 의 SM_ 값
    /// </summary>
    public enum EnumWin32ApiSystemMetricsType
    {
        XVIRTUALSCREEN = 76,
        YVIRTUALSCREEN = 77,
        VIRTUALSCREENWIDTH = 78,
        VIRTUALSCREENHEIGHT = 79,
    }
}
