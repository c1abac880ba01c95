/*
 * Turns the capture overlay into a window picker driven by global input hooks. Each mouse move is
 * sent to the UI thread, where the window under the pointer is looked up. Its bounds are stored in
 * CaptureProperty both as screen pixels and as DIPs relative to the overlay. A left click or Enter
 * captures that area and Escape cancels, and each of these events is marked handled. The hook
 * subscription lasts from construction until Dispose.
 */
using ezCapture.Common;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;

using KH = ezCapture.Service.KeyHook;
using Win = System.Windows.Forms;

namespace ezCapture.ViewModel
{
    public class CaptureScrollViewModel : BaseCaptureViewModel
    {
        private KH.HookSubscription _subscription;
        public CaptureScrollViewModel()
        {
            _subscription = KH.HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown)
                .OnMouseMove(OnHostMouseMove)
                .OnMouseDown(OnHostMouseDown);
        }

        private void OnHostKeyDown(object sender, Win.KeyEventArgs e)
        {
            if (e.KeyCode == Win.Keys.Escape)
            {
                e.Handled = true;
                KH.HookHost.InvokeOnUi(() => Cancel());
            }
            else if (e.KeyCode == Win.Keys.Enter)
            {
                e.Handled = true;
                KH.HookHost.InvokeOnUi(() => Capture());
            }
        }

        private void OnHostMouseMove(object sender, KH.MouseHookEventArgs e)
        {
            // Only the coordinates are copied into locals, so the UI-thread lambda closes over
            // plain ints rather than over the hook's event object.
            int x = e.X, y = e.Y;
            KH.HookHost.InvokeOnUi(() => HandleMouseMoveOnUi(x, y));
        }

        private void OnHostMouseDown(object sender, KH.MouseHookEventArgs e)
        {
            if (e.Button != Win.MouseButtons.Left) return;
            e.Handled = true;
            KH.HookHost.InvokeOnUi(() => base.Capture());
        }

        private void HandleMouseMoveOnUi(int x, int y)
        {
            if (!IsWindowAttached) return;
            // PointFromScreen throws InvalidOperationException when the overlay has no
            // presentation source, for example before it is shown, and such moves are simply
            // ignored.
            try
            {
                System.Drawing.Point po = new System.Drawing.Point(x, y);
                IntPtr targetWin = Win32Api.WindowFromPoint(po);
                IntPtr captureWin = Win32Api.GetWindowHandle(GetWindow);
                // When the pointer is over the overlay itself, two sibling lookups under its
                // parent at the same point are used to reach the window beneath it.
                if (targetWin == captureWin)
                {
                    IntPtr top = Win32Api.GetParent(targetWin);
                    targetWin = UtilMng.Instance.GetNextSiblingWindow(top, po, false, IntPtr.Zero);
                    targetWin = UtilMng.Instance.GetNextSiblingWindow(targetWin, po, false, targetWin);
                }
                if (targetWin == IntPtr.Zero) return;
                // The pixel bounds go straight into CaptureWidth, Height, Left and Top. The DIP
                // area comes from converting both corners with PointFromScreen, so monitor scaling
                // and the overlay's own offset are applied.
                Win32Api.GetWindowRect((int)targetWin, out Win32Api.Rect r);

                CaptureProperty.CaptureWidth = r.Right - r.Left;
                CaptureProperty.CaptureHeight = r.Bottom - r.Top;
                CaptureProperty.CaptureLeft = r.Left;
                CaptureProperty.CaptureTop = r.Top;

                var pt1 = GetWindow.PointFromScreen(new System.Windows.Point(r.Left, r.Top));
                var pt2 = GetWindow.PointFromScreen(new System.Windows.Point(r.Right, r.Bottom));
                CaptureProperty.CaptureAreaWidth = pt2.X - pt1.X;
                CaptureProperty.CaptureAreaHeight = pt2.Y - pt1.Y;
                CaptureProperty.CaptureAreaLeft = pt1.X;
                CaptureProperty.CaptureAreaTop = pt1.Y;
            }
            catch (InvalidOperationException) { }
        }

        public override void Dispose()
        {
            // The hook subscription is released before base cleanup, and setting it to null keeps
            // a repeated Dispose harmless.
            _subscription?.Dispose();
            _subscription = null;
            base.Dispose();
        }
    }
}
