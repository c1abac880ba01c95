/*
 * Represents one rectangle outline, drawn as a Polyline from a fixed start corner to the pointer
 * and then turned into a movable, erasable item. Drawing rebuilds the five-point outline on each
 * move, forcing it into a square when Shift is held. DrawEnd moves the polyline into a Grid
 * container sized from the corner bounds plus a stroke margin and attaches a hidden Item_Adorner.
 * Undo and Redo toggle the container's visibility, and the IsInCircle overloads intersect the
 * widened outline with an eraser circle in canvas coordinates.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;

namespace ezCapture.DrawItem
{
    public class DrawItemSquare : DrawItem
    {
        private DrawingPropertyContext drawingProperty;
        private CaptureViewerViewModel vm;
        Polyline shape;

        /// <summary>
        /// The press position; every rebuilt outline starts and ends here.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// After each move, holds the closed outline: start, the side corner, the opposite corner,
        /// the other side corner, then start again.
        /// </summary>
        List<Point> canvasPoints;
        List<Point> layerPoints;


        Canvas canvas;
        public Item_Adorner adroner { get; set; }

        /// <summary>
        /// Stroke thickness plus 2, used as padding on every side of the container; thickness 4
        /// gives 6, so the container is 12 wider and taller than the corner bounds.
        /// </summary>
        private double tempMargin 
        {
            get 
            {
                return shape.StrokeThickness + 2;
            }
        }

        public DrawItemSquare(Point point, Canvas canvas, CaptureViewerViewModel _vm)
        {
            vm = _vm;
            this.canvas = canvas;
            drawingProperty = new DrawingPropertyContext()
            {
                LineThickness = _vm.SquareProperty.LineThickness,
                LineColor = _vm.SquareProperty.LineColor,
                Opacity = _vm.SquareProperty.Opacity,
            };
            // Opacity from the square settings is applied to the whole outline.
            shape = new Polyline()
            {
                Opacity = drawingProperty.Opacity,
                Stroke = drawingProperty.LineColor,
                StrokeThickness = drawingProperty.LineThickness,
                Points = new PointCollection(),
            };

            shape.Tag = this;
            startPoint = point;
            canvasPoints = new() { point };
            layerPoints = new();

            canvas.Children.Add(shape);
            Panel.SetZIndex(shape, 30);
        }

        public override void DrawCancel()
        {
            if(canvas.Children.Contains(shape))
            {
                canvas.Children.Remove(shape);
            }
        }

        public override void Drawing(Point point)
        {
            // A move is skipped when the pointer lands exactly on any point of the current
            // outline, not just on the last position.
            if (!canvasPoints.Contains(point))
            {
                if(shape != null)
                {
                    Point longPoint = point;
                    //shift Key
                    bool isShift = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
                    // With Shift, both offsets take the larger magnitude and keep their signs,
                    // giving a square in the dragged direction. From start (10,10), a drag to
                    // (40,20) gives dX 30 and dY 10, so the length is 30 and the far corner is
                    // (40,40); a drag to (0,30) gives (-10,30).
                    if(isShift)
                    {
                        double longX = longPoint.X - startPoint.X;
                        double longY = longPoint.Y - startPoint.Y;
                        double lineLength = Math.Max(Math.Abs(longX), Math.Abs(longY));
                        if (longX < 0)
                            longPoint.X = startPoint.X - lineLength;
                        else
                            longPoint.X = startPoint.X + lineLength;
                        if (longY < 0)
                            longPoint.Y = startPoint.Y - lineLength;
                        else
                            longPoint.Y = startPoint.Y + lineLength;
                    }

                    // canvasPoints is replaced on each move by the five outline points, which
                    // DrawEnd uses for the bounds.
                    canvasPoints.Clear();
                    canvasPoints.Add(startPoint);
                    canvasPoints.Add(new Point(startPoint.X, longPoint.Y));
                    canvasPoints.Add(longPoint);
                    canvasPoints.Add(new Point(longPoint.X, startPoint.Y));
                    canvasPoints.Add(startPoint);

                    // The displayed polyline gets a sixth point that repeats the first side, which
                    // makes the start corner an interior vertex, joined like the other three
                    // corners instead of drawn as two loose ends.
                    shape.Points.Clear();
                    shape.Points.Add(startPoint);
                    shape.Points.Add(new Point(startPoint.X, longPoint.Y));
                    shape.Points.Add(longPoint);
                    shape.Points.Add(new Point(longPoint.X, startPoint.Y));
                    shape.Points.Add(startPoint);
                    shape.Points.Add(new Point(startPoint.X, longPoint.Y));
                }
            }
        }


        public override DrawItem DrawEnd()
        {
            // Bounds come from the outline points; if no move happened, only the start is there,
            // giving a container of just twice the margin.
            double maxX = canvasPoints.Select(p => p.X).Max();
            double minX = canvasPoints.Select(p => p.X).Min();
            double maxY = canvasPoints.Select(p => p.Y).Max();
            double minY = canvasPoints.Select(p => p.Y).Min();

            var layer = AdornerLayer.GetAdornerLayer(canvas);
            
            // Worked case: corners from (10,10) to (40,40) with thickness 2 give margin 4, a 38 by
            // 38 container placed at (6,6), and the start corner at (4,4) inside it.
            Container = new Grid
            {
                Width = maxX - minX + tempMargin * 2,
                Height = maxY - minY + tempMargin * 2,
                Tag = this,
            };

            foreach (Point p in shape.Points)
            {
                layerPoints.Add(new Point(p.X - minX + tempMargin, p.Y - minY + tempMargin));
            }

            shape.Points = new PointCollection(layerPoints);
            // The same polyline moves into the container and now draws in container coordinates;
            // IsInCircle maps it back by translating by the container's canvas position.
            canvas.Children.Remove(shape);
            Container.Children.Add(shape);
            canvas.Children.Add(Container);
            Canvas.SetTop(Container, minY - tempMargin);
            Canvas.SetLeft(Container, minX - tempMargin);
            Panel.SetZIndex(Container, 30);

            // The adorner is added to the adorner layer and hidden at once; AdronerVisble shows it
            // on demand.
            adroner = new Item_Adorner(Container, false, true);
            adroner.ElementPositionChanged += Adroner_ElementPositionChanged;
            layer.Add(adroner);
            AdronerHidden();

            return this;
        }

        private void Adroner_ElementPositionChanged(object sender, EventArgs e)
        {
        }

        public override void AdronerVisble()
        {
            adroner.Visibility = Visibility.Visible;
        }
        public override void AdronerHidden()
        {
            adroner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The context is tagged with the Pen content type and carries this item along with the
        /// given reason.
        /// </summary>
        public override UndoRedoActionContext MakeUndoRedoContext(UndoRedoReason type)
        {
            return new UndoRedoActionContext()
            {
                ContentType = UndoRedoContentType.Pen,
                Reson = type,
                DrewItem = this,
            };
        }

        /// <summary>
        /// Undoing an Add collapses the container and undoing a Remove shows it again; Redo does
        /// the opposite, and the item stays on the canvas throughout.
        /// </summary>
        public override void Undo(UndoRedoActionContext prop)
        {
            switch (prop.Reson)
            {
                case UndoRedoReason.Add:
                    Container.Visibility = Visibility.Collapsed;
                    break;
                case UndoRedoReason.Remove:
                    Container.Visibility = Visibility.Visible;
                    break;
            }
        }
        public override void Redo(UndoRedoActionContext prop)
        {
            switch (prop.Reson)
            {
                case UndoRedoReason.Add:
                    Container.Visibility = Visibility.Visible;
                    break;
                case UndoRedoReason.Remove:
                    Container.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// The outline's geometry is widened by its own stroke, so a hit counts anywhere on the
        /// painted line, and the eraser ellipse is placed by its Canvas.Left and Canvas.Top. Any
        /// Path that DebugEraser returns is added to the canvas, and a non-empty overlap counts as
        /// a hit.
        /// </summary>
        public override bool IsInCircle(Ellipse eraser)
        {//원1 원2 교집합
            var Shape_Line = shape.RenderedGeometry.GetWidenedPathGeometry(new Pen(shape.Stroke, shape.StrokeThickness));
            var Circle = eraser.RenderedGeometry.Clone();
            if (shape.RenderTransform != null)
            {
                System.Windows.Media.Matrix shape_matrix = shape.RenderTransform.Value;
                shape_matrix.Translate(Canvas.GetLeft(Container), Canvas.GetTop(Container));
                Shape_Line.Transform = new MatrixTransform(shape_matrix);
            }

            if (eraser.RenderTransform != null)
            {
                System.Windows.Media.Matrix eraser_matrix = eraser.RenderTransform.Value;
                eraser_matrix.Translate(Canvas.GetLeft(eraser), Canvas.GetTop(eraser));
                Circle.Transform = new MatrixTransform(eraser_matrix);

            }

            var intersectGeometry = Geometry.Combine(Shape_Line, Circle, GeometryCombineMode.Intersect, null);
            Path myPath = DebugEraser(intersectGeometry);
            if (myPath != null)
            {
                canvas.Children.Add(myPath);
            }

            return (!intersectGeometry.IsEmpty());
        }

        /// <summary>
        /// Runs the same test against a circle of radius _radius, built at the origin and moved to
        /// the adorner's mouse position minus 2 on each axis, so a pointer at (100,80) gives a
        /// center of (98,78). Without a recorded position it returns false.
        /// </summary>
        public override bool IsInCircle(EraserAdorner eraser)
        {
            if (eraser.mousePosition == null)
            {
                return false;
            }

            int Correction_Error = 2;

            var E_point = (Point)eraser.mousePosition;

            var Shape_Line = shape.RenderedGeometry.GetWidenedPathGeometry(new Pen(shape.Stroke, shape.StrokeThickness));
            var Circle = new EllipseGeometry(new Point(0, 0), eraser._radius, eraser._radius);
            if (shape.RenderTransform != null)
            {

                System.Windows.Media.Matrix shape_matrix = shape.RenderTransform.Value;
                shape_matrix.Translate(Canvas.GetLeft(Container), Canvas.GetTop(Container));
                Shape_Line.Transform = new MatrixTransform(shape_matrix);

            }

            if (eraser.RenderTransform != null)
            {
                System.Windows.Media.Matrix eraser_matrix = eraser.RenderTransform.Value;

                eraser_matrix.Translate(E_point.X - Correction_Error, E_point.Y - Correction_Error);
                Circle.Transform = new MatrixTransform(eraser_matrix);
            }

            var intersectGeometry = Geometry.Combine(Shape_Line, Circle, GeometryCombineMode.Intersect, null);

            Path myPath = DebugEraser(intersectGeometry);
            if (myPath != null)
            {
                canvas.Children.Add(myPath);
            }


            return (!intersectGeometry.IsEmpty());
        }
    }
}
