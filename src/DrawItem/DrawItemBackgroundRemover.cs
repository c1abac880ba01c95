using ezCapture.DataContext;
using ezCapture.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// 배경 제거: 클릭한 점들로 다각형을 만들고, 시작점 근처를 다시 클릭해 닫으면 다각형 밖의
    /// 이미지가 투명해집니다 (removeInside 면 안쪽).
    /// The removal is the view model's ImageClip: DrawEnd narrows it by this shape, and undo and
    /// redo put back the clip from before or after. History undoes in reverse order, so restoring
    /// the saved clip is exact.
    /// </summary>
    public class DrawItemBackgroundRemover : DrawItem
    {
        protected readonly Canvas canvas;
        protected readonly CaptureViewerViewModel vm;

        /// <summary>
        /// true: 도형 안쪽을 투명하게 (DrawItemBackgroundRemover2 의 오른쪽 버튼)
        /// </summary>
        protected bool removeInside;

        /// <summary>
        /// The outline shown while drawing. Its last point follows the pointer (DrawingPriview);
        /// the points before it are the vertices.
        /// </summary>
        private readonly Polyline outline;
        private Geometry clipBefore;
        private Geometry clipAfter;

        public Point StartPoint { get; }

        public DrawItemBackgroundRemover(Point point, Canvas canvas, CaptureViewerViewModel _vm)
        {
            this.canvas = canvas;
            vm = _vm;
            StartPoint = point;

            outline = new Polyline()
            {
                Stroke = Brushes.Red,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                Points = new PointCollection { point, point },
                IsHitTestVisible = false,
            };
            canvas.Children.Add(outline);
            Panel.SetZIndex(outline, 100);
        }

        /// <summary>
        /// 꼭짓점을 더합니다 (뒤따르는 점도 그 자리로).
        /// </summary>
        public override void Drawing(Point point)
        {
            outline.Points.Insert(outline.Points.Count - 1, point);
            outline.Points[outline.Points.Count - 1] = point;
        }

        /// <summary>
        /// 마지막 꼭짓점에서 마우스까지 선을 보여 줍니다. 끝났거나 취소된 뒤에는 아무것도 하지 않습니다.
        /// </summary>
        public void DrawingPriview(Point point)
        {
            if (!canvas.Children.Contains(outline)) return;
            outline.Points[outline.Points.Count - 1] = point;
        }

        /// <summary>
        /// Closes the vertices into a shape and keeps, of the image, what lies inside it (or
        /// outside when removeInside), on top of any earlier removal.
        /// </summary>
        public override DrawItem DrawEnd()
        {
            var vertices = outline.Points.Take(outline.Points.Count - 1).ToList();
            var figure = new PathFigure(vertices[0], new[] { new PolyLineSegment(vertices.Skip(1), true) }, true);
            var shape = new PathGeometry(new[] { figure }) { FillRule = FillRule.Nonzero };
            var image = new RectangleGeometry(new Rect(0, 0, vm.ImageWidth, vm.ImageHeight));

            clipBefore = vm.ImageClip;
            clipAfter = clipBefore;
            // A click without a shape (no area) leaves the image as it is.
            if (shape.GetArea() > 0)
            {
                clipAfter = Geometry.Combine(clipBefore ?? image, shape, removeInside ? GeometryCombineMode.Exclude : GeometryCombineMode.Intersect, null);
                clipAfter.Freeze();
            }
            vm.ImageClip = clipAfter;
            return this;
        }

        /// <summary>
        /// 그리는 중인 외곽선만 지웁니다. 적용된 제거는 실행 취소로 되돌립니다.
        /// </summary>
        public override void DrawCancel()
        {
            canvas.Children.Remove(outline);
        }

        public override void Undo(UndoRedoActionContext prop)
        {
            vm.ImageClip = clipBefore;
        }

        public override void Redo(UndoRedoActionContext prop)
        {
            vm.ImageClip = clipAfter;
        }
    }
}
