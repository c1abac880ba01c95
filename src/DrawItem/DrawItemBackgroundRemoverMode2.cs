/*
 * Lets the user draw a background-removal stroke by dragging with the left or right button. Mouse
 * down captures the mouse and creates a DrawItemBackgroundRemover2 tagged with the pressed button.
 * Moves extend the stroke while that same button stays held. Release ends the stroke and raises
 * HandleDrewingItem with the item and the edit mode. The isDrawing flag ties these three handlers
 * together, so only one drag is active at a time.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using Point = System.Windows.Point;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

using Cursors = System.Windows.Input.Cursors;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using SizeConverter = System.Windows.SizeConverter;

namespace ezCapture.DrawItem
{
    public class DrawItemBackgroundRemoverMode2 : IDrawItemMouseFunction
    {
        EnumEditMode editMode;
        DrawItemBackgroundRemover2 drawItem;
        List<Point> points;
        CaptureViewerViewModel vm;
        bool isDrawing;
        public DrawItemBackgroundRemoverMode2(EnumEditMode editMode, CaptureViewerViewModel _vm)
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
            // A press during an active drag, or with any button other than left or right, is
            // ignored, so one drag always owns one item.
            if (this.isDrawing || (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right))
            {
                return;
            }

            Canvas canvas = sender as Canvas;

            this.points.Clear();
            // Capture keeps move and up events arriving at this canvas even when the pointer
            // leaves it, so the release is still seen.
            Mouse.Capture(canvas);
            // The pressed button is stored on the item, and the move and up handlers compare
            // against it.
            this.drawItem = new DrawItemBackgroundRemover2(Mouse.GetPosition(canvas), canvas, this.vm, e.ChangedButton);
            isDrawing = true;
        }

        public void DIMouseMove(object sender, MouseEventArgs e)
        {
            Canvas canvas = sender as Canvas;

            // A move adds a point only while the drag's own button is still down, so moves after a
            // release that was never handled add nothing.
            if (drawItem != null && isDrawing &&
                ((drawItem.MouseButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Pressed) ||
                (drawItem.MouseButton == MouseButton.Right && Mouse.RightButton == MouseButtonState.Pressed)))
            {
                var now = e.GetPosition(canvas);
                this.drawItem.Drawing(now);
            }
        }

        public void DIMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDrawing)
            {
                // A left drag ends only when the left button itself is released; a right drag ends
                // on any release event once the right button is up.
                if ((drawItem.MouseButton == e.ChangedButton && drawItem.MouseButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Released) ||
                        (drawItem.MouseButton == MouseButton.Right && Mouse.RightButton == MouseButtonState.Released))
                {
                    // Gives back the capture taken on mouse down.
                    Mouse.Capture(null);
                    var drew = new DrewItem()
                    {
                        Item = drawItem.DrawEnd(),
                        Mode = editMode,
                    };

                    HandleDrewingItem?.Invoke(sender, drew);
                    // Reset after listeners have run, so the next press is accepted and starts a
                    // new item.
                    isDrawing = false;
                    this.drawItem?.DrawCancel();
                }

            }
        }

    }
}
