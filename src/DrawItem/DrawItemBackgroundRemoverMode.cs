/*
 * Lets the user outline a background-removal area on a canvas by left-clicking polygon corners.
 * The first click creates a DrawItemBackgroundRemover at that point, and each later click adds a
 * vertex. Mouse moves update a preview from the current pointer position. A click close enough to
 * the start point closes the shape, finishes the item and passes it, with the edit mode, to
 * HandleDrewingItem listeners.
 */
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Cursors = System.Windows.Input.Cursors;
using SizeConverter = System.Windows.SizeConverter;

namespace ezCapture.DrawItem
{
    public class DrawItemBackgroundRemoverMode : IDrawItemMouseFunction
    {
        EnumEditMode editMode;
        DrawItemBackgroundRemover drawItem;
        List<Point> points;
        CaptureViewerViewModel vm;
        bool isDrawing;

        public DrawItemBackgroundRemoverMode(EnumEditMode editMode, CaptureViewerViewModel _vm)
        {
            this.points = new List<Point>();
            this.editMode = editMode;
            this.vm = _vm;
        }
        public void Cancel()
        {
            this.isDrawing = false;
            this.drawItem?.DrawCancel();
        }
        public event EventHandler<DrewItem>? HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext>? HandleModifyItem;

        public void DIMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Canvas canvas = sender as Canvas;
                Point p = e.GetPosition(canvas);
                // Clicks outside the canvas are dropped, so every vertex lies within 0..Width and
                // 0..Height.
                if (p.X < 0 || p.X > canvas.Width || p.Y < 0 || p.Y > canvas.Height)
                {
                    return;
                }
                if (this.drawItem != null && isDrawing)
                {
                    // The clicked point is added before the closing check, so a closing click
                    // first adds its own vertex.
                    drawItem.Drawing(p);

                    // Both axes must be within range, e.g. if the range were 10, with a start of
                    // (100,100) a click at (106,95) closes the shape but (112,100) does not.
                    if (Math.Abs(drawItem.StartPoint.X - p.X) < Global.DrawingShapeEndRangePixel && Math.Abs(drawItem.StartPoint.Y - p.Y) < Global.DrawingShapeEndRangePixel)
                    {
                        // Repeats the start point as the last vertex so the outline ends exactly
                        // where it began.
                        drawItem.Drawing(drawItem.StartPoint);
                        Mouse.Capture(null);

                        var drew = new DrewItem()
                        {
                            Item = drawItem.DrawEnd(),
                            Mode = editMode,
                        };

                        System.Threading.Thread.Sleep(1000);
                        HandleDrewingItem?.Invoke(sender, drew);

                        // Clearing the flag means the next click takes the else branch and starts
                        // a new item instead of extending this one.
                        isDrawing = false;
                        this.drawItem?.DrawCancel();
                    }
                }
                else
                {
                    this.drawItem = new DrawItemBackgroundRemover(p, canvas, this.vm);
                    isDrawing = true;
                }
            }
        }

        public void DIMouseMove(object sender, MouseEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            Point p = e.GetPosition(canvas);
            // Before the first click drawItem is null, so moves do nothing until an item exists.
            this.drawItem?.DrawingPriview(p);
        }

        public void DIMouseUp(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
