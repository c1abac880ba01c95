/*
 * Implements the mouse-mode interface for a selection mode whose cancel and mouse handlers do
 * nothing, so events routed here leave the canvas unchanged.
 */
using ezCapture.DataContext;
using ezCapture.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ezCapture.DrawItem
{
    public class DrawItemSelectorMode : IDrawItemMouseFunction
    {
        public event EventHandler<DrewItem> HandleDrewingItem;
        public event EventHandler<UndoRedoActionContext> HandleModifyItem;

        private FrameworkElement Selected;
        private EnumEditMode editMode;
        private CaptureViewerViewModel vm;
        private Point? mousePosition { get; set; }
        public DrawItemSelectorMode(EnumEditMode editMode, CaptureViewerViewModel _vm)
        {
            this.editMode = editMode;
            vm = _vm;
        }

        public void Cancel()
        {
        }

        public void DIMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        public void DIMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void DIMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Returns the first visible child of the canvas, in child order, that reports the mouse
        /// over it. DefaultIfEmpty supplies null for First when no child matches, so the result is
        /// null in that case.
        /// </summary>
        private FrameworkElement GetShape(Canvas canvas)
        {
            return canvas.Children.OfType<FrameworkElement>().Where(s =>
            {
                return (s.Visibility == Visibility.Visible && s.IsMouseOver);
            }).DefaultIfEmpty(null).First();
        }
    }
}
