namespace ezCapture.DataContext
{
    /// <summary>
    /// 그리기 도구가 끝낸 항목과 그 도구. 지우개(Eraser)가 보낸 항목은 지워진 항목입니다.
    /// </summary>
    public class DrewItem
    {
        public DrawItem.DrawItem Item { get; set; }
        public EnumEditMode Mode { get; set; }
    }
}
