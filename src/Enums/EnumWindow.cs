namespace ezCapture.Enums
{
    /// <summary>
    /// App.GetAppWindow 로 찾는 창
    /// </summary>
    public enum EnumWindow
    {
        MainWindow,
        SettingWindow,
        CurrentWindow,
    }
}
