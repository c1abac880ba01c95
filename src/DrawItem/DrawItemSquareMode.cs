/*
 * Handles one square at a time. drawItem holds the square in progress, and isDrawing gates move
 * and release. The calls must come as press, moves, then release, and Cancel can end the drag
 * between them.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// Square mode mouse handling, as DrawItemCircleMode does for ellipses: each press starts a
    /// new DrawItemSquare, moves resize it, and release finishes it and raises HandleDrewingItem.
    /// </summary>
    public class DrawItemSquareMode : IDrawItemMouseFunction
    {
        private readonly EnumEditMode editMode;
        private readonly CaptureViewerViewModel vm;
        private DrawItemSquare drawItem;
        /// <summary>
        /// True only from a press until the next release or Cancel. It keeps a release with no
        /// press, or one after Cancel, from calling DrawEnd.
        /// </summary>
        private bool isDrawing;

        public DrawItemSquareMode(EnumEditMode editMode, CaptureViewerViewModel _vm)
        {
            this.editMode = editMode;
            vm = _vm;
        }

        public event EventHandler<DrewItem> HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext> HandleModifyItem;

        public void Cancel()
        {
            isDrawing = false;
            drawItem?.DrawCancel();
        }

        public void DIMouseDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = sender as Canvas;
            drawItem = new DrawItemSquare(e.GetPosition(canvas), canvas, vm);
            // Capturing the mouse keeps moves and the release coming to the canvas if the pointer
            // leaves it mid-drag.
            Mouse.Capture(canvas);
            isDrawing = true;
        }

        public void DIMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && drawItem != null && isDrawing)
            {
                drawItem.Drawing(e.GetPosition(sender as Canvas));
            }
        }

        public void DIMouseUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            if (Mouse.LeftButton == MouseButtonState.Released && isDrawing)
            {
                HandleDrewingItem?.Invoke(sender, new DrewItem()
                {
                    Item = drawItem.DrawEnd(),
                    Mode = editMode,
                });
            }
            // This is cleared on every release, whichever button, so each new square needs a new
            // press.
            isDrawing = false;
        }
    }
}
