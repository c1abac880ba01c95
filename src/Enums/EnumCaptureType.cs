namespace ezCapture.Enums
{
    /// <summary>
    /// 캡처 종류. 값은 EnumUiMenuCaptureType 과 같아야 합니다 (Drag_Rect = CustomSize).
    /// </summary>
    public enum EnumCaptureType
    {
        None = 0,
        FullScreen = 1,
        Window = 2,
        UnitArea = 3,
        Drag_Rect = 4,
        SizeSpecified = 5,
        Scroll = 6,
        Video = 7,
        Drag_Circle = 8,
        Drag_Round = 9,
    }
}
