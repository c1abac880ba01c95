namespace ezCapture.DataContext
{
    /// <summary>
    /// 편집창 그리기 모드
    /// </summary>
    public enum EnumEditMode
    {
        Selector,
        Pen,
        Square,
        Circle,
        Eraser,
        Mosaic,
        BackgroundRemover,
        BackgroundRemover2,
    }
}
