/*
 * Highlights the window under the cursor as the capture target, driven by global mouse and
 * keyboard hooks whose callbacks post work to the UI thread. On each move, the window found at the
 * cursor gives a screen-pixel area and a window-unit area in CaptureProperty. In Window mode, the
 * root window's client area is used; in UnitArea mode, the full bounds of the window under the
 * cursor are used. A left press or Enter captures the last highlighted area, and Escape cancels.
 */
using System;
using ezCapture.Common;
using ezCapture.Enums;

namespace ezCapture.ViewModel
{
    public class CaptureObjectViewModel : BaseCaptureViewModel
    {
        private Service.KeyHook.HookSubscription? _subscription;

        public CaptureObjectViewModel()
        {
            // Only key down, move and press are subscribed; release events are not needed because
            // a press captures at once.
            _subscription = Service.KeyHook.HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown)
                .OnMouseMove(OnHostMouseMove)
                .OnMouseDown(OnHostMouseDown);
        }

        #region Hook handlers

        /// <summary>
        /// Runs on the hook thread; it flags the key and posts Cancel or Capture to the UI thread.
        /// </summary>
        private void OnHostKeyDown(object? sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                e.Handled = true;
                Service.KeyHook.HookHost.InvokeOnUi(() => Cancel());
                return;
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                e.Handled = true;
                Service.KeyHook.HookHost.InvokeOnUi(() => Capture());
            }
        }

        private void OnHostMouseMove(object? sender, Service.KeyHook.MouseHookEventArgs e)
        {
            int x = e.X, y = e.Y;
            Service.KeyHook.HookHost.InvokeOnUi(() => HandleMouseMoveOnUi(x, y));
        }

        private void OnHostMouseDown(object? sender, Service.KeyHook.MouseHookEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
            e.Handled = true;
            // Captures on the press itself, using whatever area the last move wrote.
            Service.KeyHook.HookHost.InvokeOnUi(() => Capture());
        }

        #endregion

        #region Handlers (run on UI thread)

        private void HandleMouseMoveOnUi(int x, int y)
        {
            if (!IsWindowAttached) return;
            try
            {
                // WindowFromPoint takes the raw screen-pixel hook coordinates.
                nint hWnd = Win32Api.WindowFromPoint(new System.Drawing.Point(x, y));

                Win32Api.Rect rect;
                System.Windows.Point drawingStartPoint;
                System.Windows.Point drawingEndPoint;

                switch (CaptureProperty.CaptureType)
                {
                    case EnumCaptureType.Window:
                        // The handle is replaced by its root window (GA_ROOT) before the client
                        // rectangle is read, so the whole top window's client area is used rather
                        // than a child control, and an owned dialog is not swapped for its owner.
                        hWnd = Win32Api.GetAncestor((int)hWnd, 2);
                        Win32Api.GetClientRect((int)hWnd, out rect);
                        Win32Api.Point point;
                        // Converts the client origin to screen pixels, which becomes the capture's
                        // top-left corner.
                        Win32Api.ClientToScreen((int)hWnd, out point);
                        CaptureProperty.CaptureLeft = point.X;
                        CaptureProperty.CaptureTop = point.Y;
                        System.Windows.Point pos_client = GetWindow.PointFromScreen(new System.Windows.Point(point.X, point.Y));
                        CaptureProperty.CaptureAreaLeft = pos_client.X;
                        CaptureProperty.CaptureAreaTop = pos_client.Y;
                        break;
                    case EnumCaptureType.UnitArea:
                        Win32Api.GetWindowRect((int)hWnd, out rect);
                        CaptureProperty.CaptureLeft = rect.Left;
                        CaptureProperty.CaptureTop = rect.Top;
                        System.Windows.Point pos_win = GetWindow.PointFromScreen(new System.Windows.Point(rect.Left, rect.Top));
                        CaptureProperty.CaptureAreaLeft = pos_win.X;
                        CaptureProperty.CaptureAreaTop = pos_win.Y;
                        break;
                    default:
                        // Other capture types leave the current area untouched.
                        return;
                }

                CaptureProperty.CaptureWidth = rect.Right - rect.Left;
                CaptureProperty.CaptureHeight = rect.Bottom - rect.Top;

                drawingStartPoint = GetWindow.PointFromScreen(new System.Windows.Point(rect.Left, rect.Top));
                drawingEndPoint = GetWindow.PointFromScreen(new System.Windows.Point(rect.Right, rect.Bottom));

                // The window-unit size comes from the difference between the two converted
                // corners.
                CaptureProperty.CaptureAreaWidth = drawingEndPoint.X - drawingStartPoint.X;
                CaptureProperty.CaptureAreaHeight = drawingEndPoint.Y - drawingStartPoint.Y;
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        #endregion

        public override void Dispose()
        {
            // Removing the subscription first stops new hook events before base disposal.
            _subscription?.Dispose();
            _subscription = null;
            base.Dispose();
        }
    }
}
