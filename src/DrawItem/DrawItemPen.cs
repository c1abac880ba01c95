/*
 * Represents one freehand stroke, drawn as a Polyline on a canvas and then turned into a movable,
 * erasable item. While drawing, the constructor puts the polyline straight on the canvas and
 * Drawing grows it. DrawEnd measures the recorded points, moves the polyline into a Grid container
 * sized with a stroke margin, places that container at the same canvas spot and attaches a hidden
 * Item_Adorner. After that, Undo and Redo only toggle the container's visibility, and the two
 * IsInCircle overloads test the widened stroke against an eraser circle in canvas coordinates.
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
    public class DrawItemPen : DrawItem
    {
        private CaptureViewerViewModel vm;

        private DrawingPropertyContext drawingProperty;
        Polyline shape;

        /// <summary>
        /// Every point received while drawing, in canvas coordinates; DrawEnd takes the bounding
        /// box from these.
        /// </summary>
        List<Point> canvasPoints;
        /// <summary>
        /// Filled only by DrawEnd, with the displayed points shifted into the container's
        /// coordinates.
        /// </summary>
        List<Point> layerPoints;


        Canvas canvas;
        public Item_Adorner adroner { get; set; }
        /// <summary>
        /// Padding around the stroke bounds, so that the stroke, which extends half its thickness
        /// past each point, fits inside the container; a thickness of 3 gives 5.
        /// </summary>
        private double tempMargin 
        {
            get 
            {
                return shape.StrokeThickness + 2;
            }
        }

        public DrawItemPen(Point point, Canvas canvas, CaptureViewerViewModel _vm)
        {
            this.canvas = canvas;
            vm = _vm;

            drawingProperty = new DrawingPropertyContext()
            {
                LineColor = vm.PenProperty.LineColor,
                LineThickness = vm.PenProperty.LineThickness,
            };
            shape = new Polyline()
            {
                Stroke = drawingProperty.LineColor,
                StrokeThickness = drawingProperty.LineThickness,
                Points = new System.Windows.Media.PointCollection(),
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
            };

            // The shape's Tag points back to this item, as the container's Tag does later, so code
            // holding either visual can reach this item.
            shape.Tag = this;
            // The starting point is recorded but not added to the polyline, so it only appears
            // once a move arrives.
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
            // A move onto the last position is skipped; a stroke that crosses or retraces itself
            // keeps those points.
            if (canvasPoints.Last() != point)
            {
                if(shape != null)
                {
                    // Shift is read on every move, so pressing or releasing it mid-stroke switches
                    // the displayed line without losing the points already recorded.
                    bool isShift = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
                    // The raw point is recorded before any snapping, so canvasPoints keeps the
                    // full path even while only a straight line is shown.
                    canvasPoints.Add(point);
                    if(isShift && canvasPoints.Count > 0)
                    {
                        Point startPoint = canvasPoints.First();
                        double dX = point.X - startPoint.X;
                        double dY = point.Y - startPoint.Y;

                        // Snaps to whichever axis the pointer has moved further along: from start
                        // (10,10), a point at (50,20) has dX 40 against dY 10 and becomes (50,10),
                        // a horizontal line.
                        if(Math.Abs(dX) > Math.Abs(dY))
                        {
                            point = new Point(point.X, startPoint.Y);
                        }
                        else 
                        {
                            point = new Point(startPoint.X, point.Y);
                        }
                        shape.Points.Clear();
                        shape.Points.Add(startPoint);
                        shape.Points.Add(point);
                        return;
                    }
                    shape.Points.Clear();
                    // Without Shift, the polyline is rebuilt from every recorded point, including
                    // the start.
                    shape.Points = new System.Windows.Media.PointCollection(canvasPoints);
                }
            }
        }

        public override DrawItem DrawEnd()
        {
            // Bounds come from all recorded points, while the shifted points below come from the
            // polyline as displayed. Max and Min need at least one point, which the constructor
            // supplies.
            double maxX = canvasPoints.Select(p => p.X).Max();
            double minX = canvasPoints.Select(p => p.X).Min();
            double maxY = canvasPoints.Select(p => p.Y).Max();
            double minY = canvasPoints.Select(p => p.Y).Min();

            var layer = AdornerLayer.GetAdornerLayer(canvas);

            // Worked case: x from 100 to 150 with thickness 3 gives margin 5, width 60 and a left
            // edge of 95, and a point at x 100 lands at x 5 inside the container.
            Container = new Grid
            {
                Width = maxX - minX+ tempMargin * 2,
                Height = maxY - minY + tempMargin * 2,
                Tag = this,
            };

            foreach (Point p in shape.Points)
            {
                layerPoints.Add(new Point(p.X - minX + tempMargin, p.Y - minY + tempMargin));
            }

            shape.Points = new System.Windows.Media.PointCollection(layerPoints);
            // The same polyline is moved into the container, so from here on it draws relative to
            // the container.
            canvas.Children.Remove(shape);
            Container.Children.Add(shape);
            canvas.Children.Add(Container);
            Canvas.SetTop(Container, minY - tempMargin);
            Canvas.SetLeft(Container, minX - tempMargin);
            Panel.SetZIndex(Container, 30);

            // The adorner is added to the canvas's adorner layer and hidden at once; AdronerVisble
            // shows it on demand.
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
        /// Undo and Redo never take the container off the canvas; they only collapse or show it.
        /// Reasons other than Add and Remove do nothing.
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
        /// The polyline's rendered geometry is widened by a pen matching its stroke, so the test
        /// covers the painted area rather than the thin centerline. It is then moved by the
        /// container's canvas position so that both shapes share canvas coordinates.
        /// </summary>
        public override bool IsInCircle(Ellipse eraser)
        {
            //원1 원2 교집합

            var Shape_Line = shape.RenderedGeometry.GetWidenedPathGeometry(new Pen(shape.Stroke, shape.StrokeThickness));
            var Circle = eraser.RenderedGeometry.Clone();
            if (shape.RenderTransform != null)
            {

                System.Windows.Media.Matrix shape_matrix = shape.RenderTransform.Value;
                shape_matrix.Translate(Canvas.GetLeft(Container), Canvas.GetTop(Container));
                Shape_Line.Transform = new MatrixTransform(shape_matrix);
            }

            // The eraser ellipse is placed by its own Canvas.Left and Canvas.Top, on top of its
            // render transform.
            if (eraser.RenderTransform != null)
            {
                System.Windows.Media.Matrix eraser_matrix = eraser.RenderTransform.Value;
                eraser_matrix.Translate(Canvas.GetLeft(eraser), Canvas.GetTop(eraser));
                Circle.Transform = new MatrixTransform(eraser_matrix);
            }

            var intersectGeometry = Geometry.Combine(Shape_Line, Circle, GeometryCombineMode.Intersect, null);

            // Any Path that DebugEraser returns for the overlap is added to the canvas; the result
            // is true when the overlap has any area.
            Path myPath = DebugEraser(intersectGeometry);
            if (myPath != null)
            {
                canvas.Children.Add(myPath);
            }
            return (!intersectGeometry.IsEmpty());
        }

        /// <summary>
        /// This overload builds the eraser circle itself: radius _radius, centered at the origin,
        /// then moved to the adorner's recorded mouse position minus 1 on each axis, so a pointer
        /// at (200,150) gives a center of (199,149). With no recorded position there is no hit.
        /// </summary>
        public override bool IsInCircle(EraserAdorner eraser)
        {
            if (eraser.mousePosition == null)
            {
                return false;
            }

            int Correction_Error = 1;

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
