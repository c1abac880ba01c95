/*
 * Draws a dashed frame over the adorned element and, when movable, drags it. A left press stores
 * the pointer position and captures the mouse, each move shifts Canvas.Left/Top by the change
 * since the last point, and the release ends the drag. dragPoint is the only drag state, and null
 * means no drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// 선택된 항목의 테두리(점선). movable 이면 테두리 안을 끌어 항목을 캔버스 위에서 옮기고
    /// ElementPositionChanged 를 알립니다. showHandles 면 네 모서리에 손잡이를 그립니다.
    /// </summary>
    public class Item_Adorner : Adorner
    {
        private static readonly Pen framePen = new Pen(Brushes.DodgerBlue, 1) { DashStyle = DashStyles.Dash };

        private readonly bool showHandles;
        private readonly bool movable;
        private Point? dragPoint;

        public event EventHandler ElementPositionChanged;

        public Item_Adorner(UIElement adornedElement, bool showHandles, bool movable) : base(adornedElement)
        {
            this.showHandles = showHandles;
            this.movable = movable;
            if (movable) Cursor = Cursors.SizeAll;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(AdornedElement.RenderSize);
            // The transparent fill makes the whole frame take the mouse for dragging.
            drawingContext.DrawRectangle(Brushes.Transparent, framePen, rect);
            if (showHandles)
            {
                foreach (Point p in new[] { rect.TopLeft, rect.TopRight, rect.BottomLeft, rect.BottomRight })
                {
                    // Each handle is a 6×6 square centred on a corner; the top-left one spans
                    // (-3,-3) to (3,3), so half of it lies outside the element.
                    drawingContext.DrawRectangle(Brushes.White, framePen, new Rect(p.X - 3, p.Y - 3, 6, 6));
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Non-movable frames leave the press unhandled and dragPoint null, so moves and
            // release do nothing.
            if (!movable) return;
            dragPoint = e.GetPosition(ParentCanvas);
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragPoint == null) return;

            // Moves by the pointer's change since the last move, in the canvas's coordinates.
            Point now = e.GetPosition(ParentCanvas);
            // Example: a press at (100,50) and a move to (110,45) shift the element by +10 and -5.
            // (110,45) becomes the new base, so no step is added twice.
            Canvas.SetLeft(AdornedElement, Canvas.GetLeft(AdornedElement) + now.X - dragPoint.Value.X);
            Canvas.SetTop(AdornedElement, Canvas.GetTop(AdornedElement) + now.Y - dragPoint.Value.Y);
            dragPoint = now;
            ElementPositionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (dragPoint == null) return;
            dragPoint = null;
            ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// Press and move positions are both read relative to the adorned element's visual parent,
        /// the canvas whose Left/Top values are changed.
        /// </summary>
        private IInputElement ParentCanvas => VisualTreeHelper.GetParent(AdornedElement) as IInputElement;
    }
}
