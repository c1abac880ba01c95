/*
 * Adorner that draws a one-unit ring of radius _radius centred on the last pointer position, and
 * nothing while that position is null. UpdateMousePosition stores the point and invalidates the
 * visual, so OnRender redraws the ring. DrawItemCircle reads the public mousePosition and _radius
 * for its hit test.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ezCapture.DrawItem
{
    public class EraserAdorner : Adorner
    {
        public double _radius;
        public Point? mousePosition;
        public Pen pen;
        public Geometry clipGeometry;

        public EraserAdorner(UIElement adornedElement, double radius) : base(adornedElement)
        {
            _radius = radius;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (mousePosition == null)
                return;

            pen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#86061c")), 1.0); // 빨간 색으로 표시     
            drawingContext.DrawEllipse(null, pen, mousePosition.Value, _radius, _radius);
            // Clips to the adorner's render size, so the ring is cut off at the adorned element's
            // edges.
            this.Clip = new RectangleGeometry(new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height));
            return;
        }

        internal void UpdateMousePosition(Point? point)
        {
            mousePosition = point;
            this.InvalidateVisual();
        }


    }
}
