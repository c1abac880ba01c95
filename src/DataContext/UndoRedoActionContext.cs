using System.Windows.Media;

namespace ezCapture.DataContext
{
    /// <summary>
    /// 실행 취소/다시 실행 한 단계.
    /// Pen 항목은 DrewItem 의 Undo/Redo 가 되돌리고, Boundary 항목은 테두리의 PropertyName 값을
    /// 이전 값(Old*) 또는 새 값(New*)으로 되돌립니다.
    /// </summary>
    public class UndoRedoActionContext
    {
        public UndoRedoContentType ContentType { get; set; }
        public UndoRedoReason Reson { get; set; }
        public DrawItem.DrawItem DrewItem { get; set; }

        /// <summary>
        /// The enum has only LineColor, so every Boundary entry carries it; PropertyName tells
        /// which border value changed.
        /// </summary>
        public UndoRedoBoundaryType BoundaryType { get; set; }
        public SolidColorBrush? OldLineColor { get; set; }
        public SolidColorBrush? NewLineColor { get; set; }

        /// <summary>
        /// 바뀐 테두리 속성 이름 (DrawingPropertyContext 의 LineColor, LineThickness, CornerRadius)
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// LineThickness 또는 CornerRadius 의 이전/새 값
        /// </summary>
        public double OldValue { get; set; }
        public double NewValue { get; set; }
    }
}
