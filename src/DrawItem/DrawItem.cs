using ezCapture.DataContext;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// 편집창에 그린 항목의 기반 클래스. 이름이 네임스페이스와 같아야 DrawItem 폴더 안에서
    /// 형식으로 찾아집니다.
    /// The defaults below serve items that keep their finished mark in Container (DrawItemMosaic);
    /// DrawItemPen, DrawItemSquare and DrawItemCircle override them with their own versions.
    /// </summary>
    public abstract class DrawItem
    {
        /// <summary>
        /// 완성된 항목을 담는 캔버스의 자식. Tag 는 항목 자신이며, 실행 취소와 지우개는 이
        /// Container 의 Visibility 만 바꿉니다.
        /// </summary>
        public Grid Container { get; set; }

        /// <summary>
        /// 선택 테두리. 없는 항목(배경 제거)은 null 입니다.
        /// </summary>
        protected Item_Adorner ItemAdorner { get; set; }

        /// <summary>
        /// 지우개가 닿았는지 볼 선. Container 안에 있으며 null 이면 지우개에 걸리지 않습니다.
        /// </summary>
        protected Shape HitShape { get; set; }

        /// <summary>
        /// True draws the eraser's hit areas on the canvas (for checking the hit test by eye). Off,
        /// because those paths would also end up in the saved image.
        /// </summary>
        public static bool DebugEraserVisible = false;

        public abstract void DrawCancel();
        public abstract void Drawing(Point point);
        public abstract DrawItem DrawEnd();

        public virtual void AdronerVisble()
        {
            if (ItemAdorner != null) ItemAdorner.Visibility = Visibility.Visible;
        }

        public virtual void AdronerHidden()
        {
            if (ItemAdorner != null) ItemAdorner.Visibility = Visibility.Hidden;
        }

        public virtual UndoRedoActionContext MakeUndoRedoContext(UndoRedoReason type)
        {
            return new UndoRedoActionContext()
            {
                ContentType = UndoRedoContentType.Pen,
                Reson = type,
                DrewItem = this,
            };
        }

        /// <summary>
        /// 추가를 되돌리면 숨기고, 지우기(Remove)를 되돌리면 다시 보입니다. Redo 는 반대입니다.
        /// </summary>
        public virtual void Undo(UndoRedoActionContext prop)
        {
            Container.Visibility = prop.Reson == UndoRedoReason.Add ? Visibility.Collapsed : Visibility.Visible;
        }

        public virtual void Redo(UndoRedoActionContext prop)
        {
            Container.Visibility = prop.Reson == UndoRedoReason.Add ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 캔버스 위 지우개 원(Ellipse)이 HitShape 의 선과 겹치는지.
        /// </summary>
        public virtual bool IsInCircle(Ellipse eraser)
        {
            Geometry circle = eraser.RenderedGeometry.Clone();
            circle.Transform = new TranslateTransform(Canvas.GetLeft(eraser), Canvas.GetTop(eraser));
            return HitsStroke(circle);
        }

        /// <summary>
        /// 지우개 애드오너의 원(마우스 위치, 반지름 _radius)이 HitShape 의 선과 겹치는지.
        /// </summary>
        public virtual bool IsInCircle(EraserAdorner eraser)
        {
            if (eraser.mousePosition == null) return false;
            return HitsStroke(new EllipseGeometry(eraser.mousePosition.Value, eraser._radius, eraser._radius));
        }

        /// <summary>
        /// The stroke is widened to its painted outline and moved by the container's canvas
        /// position, so both geometries are in canvas coordinates when intersected.
        /// </summary>
        private bool HitsStroke(Geometry eraser)
        {
            if (HitShape == null || Container == null) return false;

            PathGeometry stroke = HitShape.RenderedGeometry.GetWidenedPathGeometry(new Pen(HitShape.Stroke, HitShape.StrokeThickness));
            stroke.Transform = new TranslateTransform(Canvas.GetLeft(Container), Canvas.GetTop(Container));
            PathGeometry hit = Geometry.Combine(stroke, eraser, GeometryCombineMode.Intersect, null);

            Path path = DebugEraser(hit);
            if (path != null && Container.Parent is Canvas canvas)
            {
                canvas.Children.Add(path);
            }
            return !hit.IsEmpty();
        }

        /// <summary>
        /// 지우개 판정 영역을 보여 줄 Path. DebugEraserVisible 이 꺼져 있거나 겹친 곳이 없으면 null.
        /// </summary>
        protected Path? DebugEraser(PathGeometry hit)
        {
            if (!DebugEraserVisible || hit.IsEmpty()) return null;

            return new Path()
            {
                Data = hit,
                Fill = Brushes.Blue,
                IsHitTestVisible = false,
            };
        }
    }
}
