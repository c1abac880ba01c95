namespace ezCapture.DataContext
{
    /// <summary>
    /// 실행 취소 항목의 종류
    /// </summary>
    public enum UndoRedoContentType
    {
        Pen,
        Boundary,
    }

    /// <summary>
    /// 그리기 항목이 추가되었는지 지워졌는지
    /// </summary>
    public enum UndoRedoReason
    {
        Add,
        Remove,
    }

    /// <summary>
    /// 테두리에서 바뀐 값
    /// </summary>
    public enum UndoRedoBoundaryType
    {
        LineColor,
    }
}
