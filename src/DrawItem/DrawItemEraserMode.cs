/*
 * Erases drawn items under the pointer while the left button is held. The constructor attaches an
 * EraserAdorner that draws a ring following the mouse. It also creates a transparent Ellipse,
 * which is moved onto the canvas under the pointer for hit tests. On press and on drag, getShape
 * finds the first visible Grid whose Tag item intersects that ellipse, and removeShape collapses
 * it and raises HandleDrewingItem. Cancel detaches the adorner and its handlers and takes the
 * hit-test ellipse off the canvas.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ezCapture.DrawItem
{
    public class DrawItemEraserMode : IDrawItemMouseFunction
    {
        /// <summary>
        /// Last item found under the eraser.
        /// </summary>
        private DrawItem Selected;

        CaptureViewerViewModel vm;
        EnumEditMode editMode;
        private bool isDrawing;
        private AdornerLayer _adornerLayer;
        private EraserAdorner _eraserAdorner;
        private Ellipse eraser;
        private Point? mousePosition { get; set; }
        private Canvas canvas { get; set; }

        public event EventHandler<DrewItem> HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext> HandleModifyItem;

        /// <summary>
        /// Does nothing when the element has no adorner layer above it. Otherwise any earlier
        /// adorner is replaced before the new one is added.
        /// </summary>
        public void EnableEraser(UIElement element, double radius)
        {
            _adornerLayer = AdornerLayer.GetAdornerLayer(element);
            if (_adornerLayer != null)
            {
                if (_eraserAdorner != null)
                {
                    _adornerLayer.Remove(_eraserAdorner);
                }
                _eraserAdorner = new EraserAdorner(element, radius);
                _adornerLayer.Add(_eraserAdorner);
                element.MouseMove += OnMouseMove;
                element.MouseLeave += OnMouseLeave;
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_adornerLayer != null)
            {
                _adornerLayer.Dispatcher.Invoke(() =>
                {
                    _eraserAdorner?.UpdateMousePosition(null);
                });
            }
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_adornerLayer != null)
            {
                _adornerLayer.Dispatcher.Invoke(() =>
                {
                    // The position is taken relative to the adorned element, so the ring is drawn
                    // in that element's coordinates.
                    _eraserAdorner?.UpdateMousePosition(Mouse.GetPosition(_eraserAdorner?.AdornedElement));
                });
            }
        }

        /// <summary>
        /// Acts only while an adorner is attached; it also detaches the move and leave handlers
        /// added by EnableEraser.
        /// </summary>
        public void DisableEraser(UIElement element)
        {
            if (_adornerLayer != null && _eraserAdorner != null)
            {
                _adornerLayer.Remove(_eraserAdorner);
                element.MouseMove -= OnMouseMove;
                element.MouseLeave -= OnMouseLeave;
                _eraserAdorner = null;
            }
        }

        /// <summary>
        /// The property initializer runs before the constructor body, so the hit-test ellipse is
        /// built as 10x10, matching the adorner ring of radius 5.
        /// </summary>
        private int radius { get; set; } = 5;


        public DrawItemEraserMode(EnumEditMode editMode, CaptureViewerViewModel _vm, Canvas _canvas)
        {
            this.editMode = editMode;
            this.eraser = new Ellipse()
            {
                Width = radius * 2,
                Height = radius * 2,
            };
            this.eraser.Fill = Brushes.Transparent;
            this.vm = _vm;
            this.canvas = _canvas;
            EnableEraser(this.canvas, this.radius);
        }
        public void Cancel()
        {
            this.isDrawing = false;
            DisableEraser(this.canvas);
            this.canvas.Children.Remove(this.eraser);
        }

        public void DIMouseDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = sender as Canvas;
            Point p = e.GetPosition(canvas);

            // forhit test
            if (!canvas.Children.Contains(this.eraser))
            {
                canvas.Children.Add(this.eraser);
            }
            // Centres the hit-test ellipse on the pointer: p = (100,50) gives Left 95 and Top 45.
            Canvas.SetLeft(eraser, p.X - this.radius);
            Canvas.SetTop(eraser, p.Y - this.radius);

            this.isDrawing = true;

            if (e.ChangedButton == MouseButton.Left && this.isDrawing)
            {
                // getShape returns null until a position has been stored here.
                if (this.mousePosition != p)
                {
                    this.mousePosition = p;
                }

                this.Selected = getShape(canvas);
                if (this.Selected != null)
                {
                    removeShape(canvas, this.Selected);
                }
            }
        }

        public void DIMouseMove(object sender, MouseEventArgs e)
        {
            var canvas = sender as Canvas;
            Point p = e.GetPosition(canvas);

            // for hit test
            if (!canvas.Children.Contains(this.eraser))
            {
                canvas.Children.Add(this.eraser);
            }
            Canvas.SetLeft(eraser, p.X - this.radius);
            Canvas.SetTop(eraser, p.Y - this.radius);

            // Erasing goes on only while a press that started here is still held; plain moves just
            // reposition the hit-test ellipse.
            if (e.LeftButton == MouseButtonState.Pressed && this.isDrawing)
            {
                if (this.mousePosition != p)
                {
                    this.mousePosition = p;
                }

                this.Selected = getShape(canvas);
                if (this.Selected != null)
                {
                    removeShape(canvas, this.Selected);
                }
            }
        }

        public void DIMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
            {
                isDrawing = false;
            }
        }


        /// <summary>
        /// Only Grid children are considered, in child order. DefaultIfEmpty(null).First() yields
        /// the first container whose item reports a hit, or null when there is none.
        /// </summary>
        private DrawItem getShape(Canvas canvas)
        {
            if (this.mousePosition == null) 
                return null;

            Grid? shape = canvas.Children.OfType<Grid>().Where(s => {

                if (s.Visibility == Visibility.Visible && s.Tag != null)
                {
                    var shape = s.Tag as DrawItem;
                    if (shape != null) {
                        return shape.IsInCircle(this.eraser);
                    }
                }
                return false;
            }).DefaultIfEmpty(null).First();

            if (shape != null) 
                return shape.Tag as DrawItem;

            return null;
        }

        private void removeShape(Canvas canvas, DrawItem item)
        {
            // Only visible containers are erased. A hidden or collapsed one returns early, so an
            // item already erased is not reported again as the pointer keeps passing over it.
            if (item.Container == null)
                return;

            if (item.Container.Visibility == Visibility.Hidden)
                return;

            if (item.Container.Visibility == Visibility.Collapsed)
                return;

            // Collapsing also makes later getShape calls skip this container.
            item.Container.Visibility = Visibility.Collapsed;

            DrewItem drew = new DrewItem()
            {
                Item = item,
                Mode = this.editMode
            };
            // Listeners get the erased item with this mode, and the canvas as sender.
            this.HandleDrewingItem?.Invoke(canvas, drew);
        }
    }
}
