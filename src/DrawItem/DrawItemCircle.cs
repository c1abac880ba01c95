/*
 * Draws an ellipse on a canvas by press-and-drag, then turns it into an item that can be selected,
 * undone and erased. The constructor puts a zero-size Ellipse at the press point. Each Drawing
 * call rebuilds the bounding box from that fixed start point to the pointer, and makes it square
 * while Shift is held. DrawEnd moves the ellipse into a padded Grid container and attaches a
 * hidden adorner, so DrawEnd must run before the adorner, Undo or Redo members are used, since
 * they rely on Container and adroner. The IsInCircle overloads test the ellipse's stroke band
 * against an eraser shape.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// Ellipse item. canvasPoints holds only the press point until the first accepted move, and
    /// after that the closed five-point outline of the current bounding box.
    /// </summary>
    public class DrawItemCircle : DrawItem
    {
        CaptureViewerViewModel vm;
        DrawingPropertyContext drawingProperty;
        Ellipse shape;
        /// <summary>
        /// Fixed corner of the drag; every resize measures from here.
        /// </summary>
        Point startPoint;
        List<Point> canvasPoints;
        List<Point> layerPoints;
        Canvas canvas;

        public Item_Adorner adroner { get; set; }
        /// <summary>
        /// Padding on each side of the container, equal to the stroke thickness plus 2. For
        /// example, thickness 3 gives 5, so a 40x20 ellipse gets a 50x30 container.
        /// </summary>
        private double tempMargin => this.shape.StrokeThickness + 2;

        public DrawItemCircle(Point point, Canvas canvas, CaptureViewerViewModel _vm)
        {
            this.canvas = canvas;
            this.vm = _vm;

            // Takes the view model's circle settings at press time; the ellipse below is styled
            // from this copy.
            drawingProperty = new DrawingPropertyContext()
            {
                LineColor = _vm.CircleProperty.LineColor,
                LineThickness = _vm.CircleProperty.LineThickness,
                Opacity = _vm.CircleProperty.Opacity,
            };

            this.shape = new Ellipse()
            {
                Opacity = drawingProperty.Opacity,
                Stroke = drawingProperty.LineColor,
                StrokeThickness = drawingProperty.LineThickness,
                Fill = Brushes.Transparent,
                // An empty ellipse at the press point, so a click without a drag leaves nothing
                // visible and no mark at the canvas origin.
                Width = 0,
                Height = 0,

            };
            // DrawEnd also tags the container with this item; the eraser's lookup reads the
            // container's Tag.
            this.shape.Tag = this; // for hit test

            this.startPoint = point;
            Canvas.SetLeft(this.shape, point.X);
            Canvas.SetTop(this.shape, point.Y);
            // Seeding with the press point makes Drawing ignore a move that lands back on the
            // press point, which would give a zero-size box.
            this.canvasPoints = new List<Point> { point };
            this.layerPoints = new List<Point>();

            // Added at once so the drag preview shows while the mouse moves.
            this.canvas.Children.Add(shape);
        }


        /// <summary>
        /// Removes only while the ellipse is still a direct canvas child. After DrawEnd it lives
        /// inside Container, so this call then has no effect.
        /// </summary>
        public override void DrawCancel()
        {
            if (this.canvas.Children.Contains(shape))
            {
                this.canvas.Children.Remove(shape);
            }
        }



        public override void Drawing(Point point)
        {
            // Skips a pointer position equal to any stored corner of the current outline,
            // including the start point.
            if (!this.canvasPoints.Contains(point))
            {
                if (this.shape != null)
                {
                    var _end = point;

                    // Shift makes the box square by taking the larger side in both directions. For
                    // start (10,10) and pointer (40,20), the spans are 30 and 10, so the end
                    // becomes (40,40). For pointer (0,25), the spans are 10 and 15, so the end
                    // becomes (-5,25).
                    if ((Keyboard.IsKeyDown(Key.LeftShift))
                        || (Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        var x = Math.Abs(_end.X - this.startPoint.X);
                        var y = Math.Abs(_end.Y - this.startPoint.Y);
                        var span = Math.Max(x, y);

                        if (_end.X < this.startPoint.X) _end.X = this.startPoint.X - span;
                        else _end.X = this.startPoint.X + span;


                        if (_end.Y < this.startPoint.Y) _end.Y = this.startPoint.Y - span;
                        else _end.Y = this.startPoint.Y + span;

                    }


                    // Rebuilds the closed rectangle: start, (start.X,end.Y), end, (end.X,start.Y),
                    // start. DrawEnd takes its min and max from this list.
                    this.canvasPoints.Clear();
                    this.canvasPoints.Add(this.startPoint);
                    this.canvasPoints.Add(new Point(this.startPoint.X, _end.Y));
                    this.canvasPoints.Add(_end);
                    this.canvasPoints.Add(new Point(_end.X, this.startPoint.Y));
                    this.canvasPoints.Add(this.startPoint);

                    this.shape.Width = Math.Abs(_end.X - this.startPoint.X);
                    this.shape.Height = Math.Abs(_end.Y - this.startPoint.Y);

                    // The top-left is the minimum corner, so dragging up or left moves Left and
                    // Top while Width and Height stay positive.
                    var x1 = this.canvasPoints.Select(p => p.X).Min();
                    var y1 = this.canvasPoints.Select(p => p.Y).Min();
                    Canvas.SetTop(this.shape, y1);
                    Canvas.SetLeft(this.shape, x1);
                    // Same z-index the container gets in DrawEnd, so the item keeps its stacking
                    // after it is finished.
                    Panel.SetZIndex(this.shape, 30);
                }
            }
        }

        /// <summary>
        /// Sizes the container from the outline. With no accepted move, the list holds only the
        /// press point, so the container is just the 2*tempMargin square.
        /// </summary>
        public override DrawItem DrawEnd()
        {

            var maxX = this.canvasPoints.Select(p => p.X).Max();
            var minX = this.canvasPoints.Select(p => p.X).Min();
            var maxY = this.canvasPoints.Select(p => p.Y).Max();
            var minY = this.canvasPoints.Select(p => p.Y).Min();

            AdornerLayer dragAdornerLayer = AdornerLayer.GetAdornerLayer(canvas);


            // Container 생성
            Container = new Grid()
            {
                Width = maxX - minX + tempMargin * 2,
                Height = maxY - minY + tempMargin * 2,
                Tag = this
            };

            // Reads the ellipse's canvas position before the ellipse leaves the canvas. Inside the
            // Grid, that position no longer places it, so the container takes it over.
            var x = Canvas.GetLeft(this.shape);
            var y = Canvas.GetTop(this.shape);
            this.canvas.Children.Remove(this.shape);

            Container.Children.Add(this.shape);
            this.canvas.Children.Add(Container);

            // The container sits one margin up and left, and the ellipse is centred inside it. The
            // ellipse therefore stays where it was drawn: with Left 100 and margin 5, the
            // container's Left is 95 and the ellipse sits 5 in.
            Canvas.SetLeft(Container, x - tempMargin);
            Canvas.SetTop(Container, y - tempMargin);
            Panel.SetZIndex(Container, 30);

          
            // 애드 오너 생성
            adroner = new Item_Adorner(Container, false, true);
            adroner.ElementPositionChanged += Adroner_ElementPositionChanged;
            dragAdornerLayer.Add(adroner);
            // The adorner starts hidden; AdronerVisble shows it.
            AdronerHidden();

            return this;
        }

        private void Adroner_ElementPositionChanged(object? sender, EventArgs e)
        {

        }
       
        public override void AdronerVisble()
        {
            this.adroner.Visibility = Visibility.Visible;
        }

        public override void AdronerHidden()
        {
            this.adroner.Visibility = Visibility.Hidden;
        }

        public override UndoRedoActionContext MakeUndoRedoContext(UndoRedoReason type)
        {
            return new UndoRedoActionContext()
            {
                ContentType = UndoRedoContentType.Pen,
                Reson = type,
                DrewItem = this
            };
        }

        /// <summary>
        /// Undoing an add collapses the container, and undoing a remove shows it again. The eraser
        /// skips collapsed containers.
        /// </summary>
        public override void Undo(UndoRedoActionContext prop)
        {
            if (prop.Reson == UndoRedoReason.Add)
            {
                Container.Visibility = Visibility.Collapsed;
            }
            else if (prop.Reson == UndoRedoReason.Remove)
            {
                Container.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Mirror of Undo: redoing an add shows the container, and redoing a remove collapses it.
        /// </summary>
        public override void Redo(UndoRedoActionContext prop)
        {
            if (prop.Reson == UndoRedoReason.Add)
            {
                Container.Visibility = Visibility.Visible;


            }
            else if (prop.Reson == UndoRedoReason.Remove)
            {
                Container.Visibility = Visibility.Collapsed;
            }
        }

        public override bool IsInCircle(Ellipse eraser)
        {

            // The widened path covers only the stroke band. An eraser inside the ellipse's empty
            // interior that never touches the outline is not a hit.
            PathGeometry circleRegion = shape.RenderedGeometry.GetWidenedPathGeometry(new Pen(shape.Stroke, shape.StrokeThickness));


            // A copy, so setting its Transform below leaves the eraser element's own geometry
            // unchanged.
            Geometry eraserGeometry = eraser.RenderedGeometry.Clone();
            // WPF's default RenderTransform is the identity, not null, so this normally runs. It
            // moves the outline into canvas coordinates using the Canvas.Left and Canvas.Top
            // stored on the ellipse while dragging.
            if (shape.RenderTransform != null)
            {
                Matrix transform = shape.RenderTransform.Value;
                transform.Translate(Canvas.GetLeft(shape), Canvas.GetTop(shape));
                circleRegion.Transform = new MatrixTransform(transform);
            }
            if (eraser.RenderTransform != null)
            {
                Matrix transform = eraser.RenderTransform.Value;
                transform.Translate(Canvas.GetLeft(eraser), Canvas.GetTop(eraser));
                eraserGeometry.Transform = new MatrixTransform(transform);
            }
            // Any non-empty overlap between the stroke band and the eraser counts as a hit.
            PathGeometry intersectionPath = Geometry.Combine(circleRegion, eraserGeometry, GeometryCombineMode.Intersect, null);
            bool result = !intersectionPath.IsEmpty();
            var path = DebugEraser(intersectionPath);

            if (path != null)
                this.canvas.Children.Add(path);


            return result;

        }

        public override bool IsInCircle(EraserAdorner eraser)
        {


            // The adorner clears its position when the pointer leaves the element, so there is
            // then nothing to test.
            if (eraser.mousePosition == null) return false;

            // Shifts the eraser circle one unit up and to the left of the recorded pointer.
            int Correction_Error = 1;

            PathGeometry circleRegion = shape.RenderedGeometry.GetWidenedPathGeometry(new Pen(shape.Stroke, shape.StrokeThickness));
            // Built around the origin and moved to the pointer by the transform below, with the
            // same radius as the adorner's drawn ring.
            EllipseGeometry eraserGeometry = new EllipseGeometry(new Point(0, 0), eraser._radius, eraser._radius);



            if (shape.RenderTransform != null)
            {
                Matrix transform = shape.RenderTransform.Value;
                transform.Translate(Canvas.GetLeft(shape), Canvas.GetTop(shape));
                circleRegion.Transform = new MatrixTransform(transform);
            }
            if (eraser.RenderTransform != null)
            {
                Matrix transform = eraser.RenderTransform.Value;
                transform.Translate(eraser.mousePosition.Value.X - Correction_Error, eraser.mousePosition.Value.Y - Correction_Error);
                eraserGeometry.Transform = new MatrixTransform(transform);
            }

            PathGeometry intersectionPath = Geometry.Combine(circleRegion, eraserGeometry, GeometryCombineMode.Intersect, null);
            bool result = !intersectionPath.IsEmpty();
            var path = DebugEraser(intersectionPath);

            if (path != null)
                this.canvas.Children.Add(path);

            return result;
        }


        /// <summary>
        /// Returns the angle of a RotateTransform set directly, or of the first RotateTransform
        /// among a TransformGroup's direct children. Nested groups are not searched, and 0 is
        /// returned otherwise.
        /// </summary>
        public static double GetEllipseRotationAngle(Ellipse ellipse)
        {
            RotateTransform rotateTransform = ellipse.RenderTransform as RotateTransform;
            if (rotateTransform != null)
            {
                return rotateTransform.Angle;
            }
            TransformGroup transformGroup = ellipse.RenderTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (Transform transform in transformGroup.Children)
                {
                    RotateTransform rotate = transform as RotateTransform;
                    if (rotate != null)
                    {
                        return rotate.Angle;
                    }
                }
            }

            // 회전 변환이 설정되지 않은 경우에 해당합니다.
            return 0.0;
        }


    }
}
