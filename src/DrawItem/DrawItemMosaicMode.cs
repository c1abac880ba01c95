/*
 * Drives a mosaic drawing gesture on a canvas from raw mouse events. A press creates a
 * DrawItemMosaic at the pointer and captures the mouse to the canvas. Moves made with the left
 * button held feed points to that item. A release ends the item and raises HandleDrewingItem with
 * the finished item and the edit mode. isDrawing ties the three handlers together, so after a
 * Cancel between press and release, later moves are ignored and the release produces no item.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ezCapture.DrawItem
{
    public class DrawItemMosaicMode : IDrawItemMouseFunction
    {
        public event EventHandler<DrewItem> HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext> HandleModifyItem;

        private EnumEditMode editMode;
        private DrawItemMosaic drawItem;
        private CaptureViewerViewModel vm;
        /// <summary>
        /// Set by a press and cleared by a release or Cancel; it guards both the move handler and
        /// the release handler.
        /// </summary>
        private bool isDrawing = false;

        public DrawItemMosaicMode(EnumEditMode _editMode, CaptureViewerViewModel _vm)
        {
            vm = _vm;
            editMode = _editMode;
        }

        public void Cancel()
        {
            isDrawing = false;
            drawItem?.DrawCancel();
        }

        public void DIMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            drawItem = new DrawItemMosaic(e.GetPosition(canvas), canvas, vm);

            System.Windows.Input.Mouse.Capture(canvas);
            isDrawing = true;
        }

        public void DIMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && drawItem != null && isDrawing)
            {
                Canvas canvas = sender as Canvas;

                System.Windows.Point pt = e.GetPosition(canvas);
                drawItem.Drawing(pt);
            }
        }

        public void DIMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Capture is released on every button-up, even when no stroke is in progress.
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
