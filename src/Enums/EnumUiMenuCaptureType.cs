namespace ezCapture.Enums
{
    /// <summary>
    /// 메인 메뉴 항목. SettingModel.DefaultListShowingMenu 의 값과 같습니다.
    /// </summary>
    public enum EnumUiMenuCaptureType
    {
        FullScreen = 1,
        Window = 2,
        UnitArea = 3,
        CustomSize = 4,
        SizeSpecified = 5,
        Scroll = 6,
        Video = 7,
        Drag_Circle = 8,
        Drag_Round = 9,
        ShapeCapture = 4001,
    }
}
