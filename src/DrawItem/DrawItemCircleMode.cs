/*
 * Routes a canvas's mouse events to a DrawItemCircle. A press creates the item at the pointer and
 * captures the mouse, and moves made with the left button down resize it. A release calls DrawEnd
 * and raises HandleDrewingItem with the finished item and the edit mode. isDrawing gates moves and
 * releases, so a release without a matching press finishes nothing. Cancel clears that flag and
 * removes an unfinished ellipse.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace ezCapture.DrawItem
{
    public class DrawItemCircleMode : IDrawItemMouseFunction //CircleMode
    {
        EnumEditMode editMode;
        DrawItemCircle drawItem;
        List<Point> points;
        bool isDrawing;
        CaptureViewerViewModel vm;


        public DrawItemCircleMode(EnumEditMode editMode, CaptureViewerViewModel _vm)
        {
            points = new List<Point>();
            this.editMode = editMode;
            vm = _vm;
        }

        public void Cancel()
        {
            this.isDrawing = false;
            // Once DrawEnd has run, the ellipse is inside its container, so this removes nothing.
            drawItem?.DrawCancel();
        }

        public event EventHandler<DrewItem> HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext> HandleModifyItem;

        public void DIMouseDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = sender as Canvas;
            this.points.Clear();
            this.drawItem = new DrawItemCircle(Mouse.GetPosition(canvas), canvas, vm);
            // Capture keeps move and up events coming to the canvas even when the pointer leaves
            // it during the drag.
            Mouse.Capture(canvas);
            this.isDrawing = true;
        }

        public void DIMouseMove(object sender, MouseEventArgs e)
        {
            var canvas = sender as Canvas;
            if (Mouse.LeftButton == MouseButtonState.Pressed && this.drawItem != null && this.isDrawing)
            {
                var point = e.GetPosition(canvas);
                this.drawItem.Drawing(point);
            }
        }

        public void DIMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Released before any check, so capture is always given up.
            Mouse.Capture(null);
            if (Mouse.LeftButton == MouseButtonState.Released && this.isDrawing)
            {
                DrewItem drew = new DrewItem()
                {
                    Item = this.drawItem.DrawEnd(),
                    Mode = this.editMode
                };
                // Listeners receive the same DrawItemCircle that DrawEnd returned.
                this.HandleDrewingItem?.Invoke(sender, drew);
            }
            this.isDrawing = false;
        }


    }
}
