/*
 * Turns mouse events on a canvas into one DrawItemPen stroke per drag. A press starts a new pen
 * item at the pointer and captures the mouse. Moves made with the left button held pass rounded
 * positions to it. A release finishes the item through DrawEnd and raises HandleDrewingItem with
 * the item and the edit mode; isDrawing links the three steps, and Cancel clears it.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace ezCapture.DrawItem
{
    public class DrawItemPenMode : IDrawItemMouseFunction
    {
        private EnumEditMode editMode;
        private DrawItemPen drawItem;
        private List<System.Windows.Point> points;
        private CaptureViewerViewModel vm;
        private bool isDrawing = false;

        public DrawItemPenMode(EnumEditMode editMode, CaptureViewerViewModel _vm)
        {
            points = new List<System.Windows.Point>();
            this.editMode = editMode;
            vm = _vm;
        }

        public void Cancel()
        {
            isDrawing = false;
            drawItem?.DrawCancel();
        }

        public event EventHandler<DrewItem> HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext> HandleModifyItem;

        public void DIMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            points.Clear();
            drawItem = new DrawItemPen(Mouse.GetPosition(canvas), canvas, vm);

            System.Windows.Input.Mouse.Capture(canvas);
            isDrawing = true;
        }

        public void DIMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && drawItem != null && isDrawing)
            {
                System.Windows.Point pt = e.GetPosition(canvas);
                // Rounding to two decimals makes close positions such as 12.344 and 12.341 both
                // 12.34, so the pen's check against its last point skips such near-repeats.
                pt = new System.Windows.Point(Math.Round(pt.X, 2), Math.Round(pt.Y, 2));
                drawItem.Drawing(pt);
            }
        }

        public void DIMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Capture is released on every button-up, before the drawing check.
            System.Windows.Input.Mouse.Capture(null);

            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released && isDrawing == true)
            {
                DrewItem drew = new DrewItem()
                {
                    Item = drawItem.DrawEnd(),
                    Mode = editMode,
                };
                HandleDrewingItem?.Invoke(sender, drew);
            }
            isDrawing = false;
        }
    }
}
