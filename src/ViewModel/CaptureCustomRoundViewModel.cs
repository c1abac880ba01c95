/*
 * Lets the user drag out a rounded-rectangle capture area using global mouse and keyboard hooks,
 * with an optional 40×40 magnifier that follows the cursor. Hook callbacks only copy event data
 * and post work to the UI thread through HookHost.InvokeOnUi, and all drag state is read and
 * written there. A left press records the anchor, the first move while pressed turns on
 * IsAreaDrawing, and every later move recomputes the area in CaptureProperty, both in window units
 * and in screen pixels, together with its corner radius. Releasing captures if an area was drawn
 * and cancels otherwise; Escape cancels, Enter captures, and holding Shift forces a square. While
 * drawing, the magnifier samples the point on the rounded edge nearest the cursor rather than the
 * cursor itself.
 */
using System;
using ezCapture.Common;
using ezCapture.Enums;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ezCapture.ViewModel
{
    public class CaptureCustomRoundViewModel : BaseCaptureViewModel
    {
        /// <summary>
        /// Hook registration made in the constructor; Dispose releases it so no further hook events
        /// reach this instance.
        /// </summary>
        private Service.KeyHook.HookSubscription? _subscription;
        /// <summary>
        /// Set on the first mouse move after a left press and cleared on release; UpdateDrawingArea
        /// does nothing while it is false.
        /// </summary>
        private bool isAreaDrawing;
        /// <summary>
        /// Screen-pixel position of the left press, set in HandleMouseDownOnUi.
        /// </summary>
        private System.Drawing.Point originStartPoint;
        /// <summary>
        /// Press position in window coordinates; it is the fixed corner that UpdateDrawingArea
        /// grows the area from.
        /// </summary>
        private System.Windows.Point drawingStartPoint;
        /// <summary>
        /// Latest cursor position in window coordinates; it is reset to the start point on press.
        /// </summary>
        private System.Windows.Point drawingEndPoint;

        /// <summary>
        /// Latest cursor position in screen pixels.
        /// </summary>
        private System.Drawing.Point originEndPoint;
        private bool showExpantion;
        private int expantionPositionX;
        private int expantionPositionY;
        private WriteableBitmap expantionImg;
        /// <summary>
        /// Created only when the magnifier setting is on, and set back to null on release, Cancel
        /// and Dispose, so each use checks it for null first.
        /// </summary>
        private Service.MouseMagnifierService _magnifierService;

        /// <summary>
        /// Tracks Shift from the key hook; while it is true the drawn area is forced square.
        /// </summary>
        private bool _isShiftPressed;
        /// <summary>
        /// True between a left press and its release. The move handler uses it to start drawing,
        /// and the press handler uses it to ignore a second press.
        /// </summary>
        private bool _isMouseDown;

        public CaptureCustomRoundViewModel()
        {
            // Subscribing here means hook events can arrive before the window exists, which is why
            // the move and press handlers check IsWindowAttached.
            _subscription = Service.KeyHook.HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown)
                .OnKeyUp(OnHostKeyUp)
                .OnMouseMove(OnHostMouseMove)
                .OnMouseDown(OnHostMouseDown)
                .OnMouseUp(OnHostMouseUp);
        }

        public bool IsAreaDrawing { get => isAreaDrawing; set => SetProperty(ref isAreaDrawing, value); }
        /// <summary>
        /// The setter assigns the field directly, so changes raise no property notification.
        /// </summary>
        public System.Drawing.Point OriginEndPoint { get => originEndPoint; set => originEndPoint = value; }
        public bool ShowExpantion { get => showExpantion; set => SetProperty(ref showExpantion, value); }
        public int ExpantionPositionX { get => expantionPositionX; set => SetProperty(ref expantionPositionX, value); }
        public int ExpantionPositionY { get => expantionPositionY; set => SetProperty(ref expantionPositionY, value); }
        public WriteableBitmap ExpantionImg { get => expantionImg; set => SetProperty(ref expantionImg, value); }

        protected override void LoadedWindow()
        {
            base.LoadedWindow();
            // Runs after the base load so the magnifier starts only once the window has loaded.
            InitMagnifier();
        }

        private void InitMagnifier()
        {
            ShowExpantion = Service.SettingMng.Instance.Setting.ShowCustomSizeExpantionControl;

            if (ShowExpantion)
            {
                // A 40×40 Bgra32 bitmap at 96 DPI is handed to the magnifier service, and the view
                // binds to it through ExpantionImg.
                ExpantionImg = new WriteableBitmap(40, 40, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                _magnifierService = new Service.MouseMagnifierService(ExpantionImg);
                _magnifierService.Start();
            }
        }

        /// <summary>
        /// Places the magnifier beside the cursor and flips it to the left or above when the probe
        /// point would fall off every screen. For example, with a magnifier size of 100 and a
        /// horizontal offset of 20, a cursor at x=500 probes x=625; if that point is on screen, X
        /// becomes 520, otherwise 380. The vertical probe and offset add a further 40.
        /// </summary>
        private void ChangeExpantionPosition(Point windowPoint)
        {
            try 
            {
                int magnifierSize = Global.CaptureControlSizeExpantionWidthHeight;
                int cursorWidth = Global.CaptureControlLocationExpantionX; 
                int cursorHeight = Global.CaptureControlLocationExpantionY;
                System.Drawing.Point cursorPoint = new System.Drawing.Point((int)windowPoint.X, (int)windowPoint.Y);

                if (ShowExpantion)
                {
                    int squareAreaMagnifierSize = magnifierSize + 5;
                    bool right = UtilMng.Instance.IsContainScreenPoint(GetScreenPoint(cursorPoint.X + cursorWidth + squareAreaMagnifierSize, cursorPoint.Y));
                    bool bottom = UtilMng.Instance.IsContainScreenPoint(GetScreenPoint(cursorPoint.X, (int)(cursorPoint.Y + cursorHeight + squareAreaMagnifierSize + 40.0)));
                    ExpantionPositionX = right ? cursorPoint.X + cursorWidth : cursorPoint.X - (cursorWidth + magnifierSize);
                    ExpantionPositionY = bottom ? cursorPoint.Y + cursorHeight : cursorPoint.Y - (cursorHeight + magnifierSize + 40);
                }
            }
            catch (InvalidOperationException)
            {
                // A conversion failure skips repositioning for this event only; the previous
                // position stays.
                return;
            }
        }

        /// <summary>
        /// Feeds the current cursor position through the move handler once the content has
        /// rendered, so the magnifier and mouse effect are placed before the first hook move
        /// arrives.
        /// </summary>
        protected override void ContentRenderedWindow()
        {
            base.ContentRenderedWindow();

            if (IsWindowAttached is false)
                return;

            try
            {
                System.Drawing.Point position = System.Windows.Forms.Cursor.Position;
                HandleMouseMoveOnUi(position.X, position.Y);
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }
        /// <summary>
        /// Before drawing starts, the magnifier samples the raw cursor. While drawing, it samples
        /// the nearest point on the rounded outline, which depends on the Capture* values that
        /// UpdateDrawingArea has just written.
        /// </summary>
        private void UpdateMagnifierCenter()
        {
            if (!ShowExpantion || _magnifierService == null) return;

            var cursor = System.Windows.Forms.Cursor.Position;
            int sampleX;
            int sampleY;
            if (!IsAreaDrawing)
            {
                sampleX = cursor.X; sampleY = cursor.Y;
            }
            else
            {
                (sampleX, sampleY) = ProjectToRoundedRectEdge(cursor.X, cursor.Y);
            }
            _magnifierService.UpdateCenter(sampleX, sampleY);
        }

        /// <summary>
        /// Works in screen pixels. The radius is CaptureAreaRadius scaled by DpiFactor, which falls
        /// back to 1 if it is not positive, and is clamped to half the smaller side. A cursor
        /// inside a corner square is projected onto that corner's arc. A cursor in an edge band is
        /// moved onto the straight edge. A cursor inside the core snaps to the nearest side, with
        /// ties resolved as top, then bottom, then left, then right.
        /// </summary>
        private (int x, int y) ProjectToRoundedRectEdge(int screenX, int screenY)
        {
            // Until an area with a size exists, the cursor itself is sampled.
            if (CaptureProperty.CaptureAreaWidth <= 0 || CaptureProperty.CaptureAreaHeight <= 0)
                return (screenX, screenY);

            double factor = DpiFactor > 0 ? DpiFactor : 1.0;
            int r = (int)Math.Round(CaptureProperty.CaptureAreaRadius * factor);
            // For example, a radius of 10 at factor 1.5 gives 15, and on an area 20 pixels wide it
            // is clamped to 10.
            r = Math.Max(0, Math.Min(r, Math.Min(CaptureProperty.CaptureWidth / 2, CaptureProperty.CaptureHeight / 2)));

            int left = CaptureProperty.CaptureLeft;
            int top = CaptureProperty.CaptureTop;
            int right = CaptureProperty.CaptureLeft + CaptureProperty.CaptureWidth;
            int bottom = CaptureProperty.CaptureTop + CaptureProperty.CaptureHeight;

            int leftArcX = left + r;
            int rightArcX = right - r;
            int topArcY = top + r;
            int bottomArcY = bottom - r;

            int mx = screenX;
            int my = screenY;

            // For example, with left=100, top=100, width 200, height 100 and r=10, the top-left
            // arc centre is (110,110). A cursor at (100,100) has an offset of (-10,-10) and a
            // length of 14.14, so it maps to (102.93,102.93), which rounds to (103,103).
            if (mx <= leftArcX && my <= topArcY)       return ProjectOnCircle(mx, my, leftArcX, topArcY, r);
            if (mx >= rightArcX && my <= topArcY)      return ProjectOnCircle(mx, my, rightArcX, topArcY, r);
            if (mx <= leftArcX && my >= bottomArcY)    return ProjectOnCircle(mx, my, leftArcX, bottomArcY, r);
            if (mx >= rightArcX && my >= bottomArcY)   return ProjectOnCircle(mx, my, rightArcX, bottomArcY, r);
            // These band tests catch a cursor above, below, left or right of the area, including
            // one outside it, and keep its coordinate along the edge.
            if (my <= topArcY)    return (mx, top);
            if (my >= bottomArcY) return (mx, bottom);
            if (mx <= leftArcX)   return (left, my);
            if (mx >= rightArcX)  return (right, my);

            // The cursor is strictly inside. For example, in the rectangle above, a cursor at
            // (150,180) has distances 80, 20, 50 and 150, so it snaps to the bottom edge at
            // (150,200).
            int dTop = my - top;
            int dBottom = bottom - my;
            int dLeft = mx - left;
            int dRight = right - mx;
            int dMin = Math.Min(Math.Min(dTop, dBottom), Math.Min(dLeft, dRight));
            if (dMin == dTop)    return (mx, top);
            if (dMin == dBottom) return (mx, bottom);
            if (dMin == dLeft)   return (left, my);
            return (right, my);
        }

        /// <summary>
        /// Scales the offset from the arc centre to length r, placing the point on the circle. A
        /// cursor exactly on the centre is returned unchanged to avoid dividing by zero, and with
        /// r=0 every other cursor maps to the centre, which is then the bare corner.
        /// </summary>
        private static (int, int) ProjectOnCircle(int mx, int my, int ccX, int ccY, int r)
        {
            double dx = mx - ccX;
            double dy = my - ccY;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len <= 0) return (mx, my);
            int sx = (int)Math.Round(ccX + r * dx / len);
            int sy = (int)Math.Round(ccY + r * dy / len);
            return (sx, sy);
        }

        #region Hook handlers

        /// <summary>
        /// Runs on the hook's thread, so it only flags the event and posts the action to the UI
        /// thread.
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
                return;
            }
            if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey
                || e.KeyCode == System.Windows.Forms.Keys.LShiftKey
                || e.KeyCode == System.Windows.Forms.Keys.RShiftKey)
            {
                // Shift recomputes the area at once, so the square constraint toggles without
                // waiting for a mouse move.
                Service.KeyHook.HookHost.InvokeOnUi(SetShiftPressed);
            }
        }

        private void OnHostKeyUp(object? sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey
                || e.KeyCode == System.Windows.Forms.Keys.LShiftKey
                || e.KeyCode == System.Windows.Forms.Keys.RShiftKey)
            {
                Service.KeyHook.HookHost.InvokeOnUi(ClearShiftPressed);
            }
        }

        private void OnHostMouseMove(object? sender, Service.KeyHook.MouseHookEventArgs e)
        {
            // Coordinates are copied to locals so the posted lambda captures plain values rather
            // than the event args.
            int x = e.X, y = e.Y;
            Service.KeyHook.HookHost.InvokeOnUi(() => HandleMouseMoveOnUi(x, y));
        }

        private void OnHostMouseDown(object? sender, Service.KeyHook.MouseHookEventArgs e)
        {
            // Only the left button is handled; other buttons return without being marked handled.
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
            e.Handled = true;
            int x = e.X, y = e.Y;
            Service.KeyHook.HookHost.InvokeOnUi(() => HandleMouseDownOnUi(x, y));
        }

        private void OnHostMouseUp(object? sender, Service.KeyHook.MouseHookEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
            e.Handled = true;
            Service.KeyHook.HookHost.InvokeOnUi(HandleMouseUpOnUi);
        }

        #endregion

        #region Handlers (run on UI thread)

        private void HandleMouseMoveOnUi(int x, int y)
        {
            if (!IsWindowAttached) return;

            try
            {
                var w = GetWindow;
                Point position = w.PointFromScreen(new Point(x, y));
                // The mouse-effect point is stored in window units, rounded to whole numbers.
                CaptureProperty.MouseEffectPoint = new System.Drawing.Point((int)Math.Round(position.X), (int)Math.Round(position.Y));
                OriginEndPoint = new System.Drawing.Point(x, y);

                ChangeExpantionPosition(new Point(position.X, position.Y));

                drawingEndPoint = new Point(position.X, position.Y);

                // Drawing begins only on a move after the press, so a click without a drag never
                // creates an area. UpdateLayout runs a layout pass right after IsAreaDrawing
                // changes.
                if (_isMouseDown && !IsAreaDrawing)
                {
                    IsAreaDrawing = true;
                    w?.UpdateLayout();
                }

                // The area must be updated first, because the magnifier's edge projection reads
                // the freshly written Capture* values.
                UpdateDrawingArea();
                UpdateMagnifierCenter();
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        private void HandleMouseDownOnUi(int x, int y)
        {
            if (!IsWindowAttached) return;
            // A second press before the release is ignored, so the anchor cannot be moved in the
            // middle of a drag.
            if (_isMouseDown) return;

            try
            {
                var window = GetWindow;

                originStartPoint = new System.Drawing.Point(x, y);
                // Start and end are made equal, so any area computed before the next move has zero
                // raw size.
                originEndPoint = originStartPoint;
                Point position = window.PointFromScreen(new Point(x, y));
                drawingStartPoint = new Point(position.X, position.Y);
                drawingEndPoint = drawingStartPoint;

                _isMouseDown = true;

                ChangeExpantionPosition(new Point(position.X, position.Y));
                UpdateMagnifierCenter();
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        /// <summary>
        /// Clears the press flag and, if no area was dragged, cancels. Otherwise it stops drawing
        /// and disposes the magnifier before calling Capture.
        /// </summary>
        private void HandleMouseUpOnUi()
        {
            _isMouseDown = false;

            if (!IsAreaDrawing)
            {
                Cancel();
                return;
            }

            IsAreaDrawing = false;
            _magnifierService?.Dispose();
            _magnifierService = null;
            Capture();
        }

        /// <summary>
        /// Both Shift handlers refresh the area and the magnifier sample so the change shows
        /// immediately.
        /// </summary>
        private void SetShiftPressed() { _isShiftPressed = true; UpdateDrawingArea(); UpdateMagnifierCenter(); }
        private void ClearShiftPressed() { _isShiftPressed = false; UpdateDrawingArea(); UpdateMagnifierCenter(); }

        #endregion

        /// <summary>
        /// Acts only while drawing in Drag_Round mode. The start point stays fixed and the area
        /// grows toward the cursor, each side no smaller than MinSizeDIP. For example, with start
        /// (100,100), end (40,130) and a minimum of 10, the area is 60×30 at left 40, top 100. With
        /// Shift held it becomes 60×60 at the same left and top.
        /// </summary>
        private void UpdateDrawingArea()
        {
            if (IsAreaDrawing is false || CaptureProperty.CaptureType != EnumCaptureType.Drag_Round)
                return;

            bool isRight = drawingEndPoint.X >= drawingStartPoint.X;
            bool isBottom = drawingEndPoint.Y >= drawingStartPoint.Y;
            double rawWidth = Math.Abs(drawingEndPoint.X - drawingStartPoint.X);
            double rawHeight = Math.Abs(drawingEndPoint.Y - drawingStartPoint.Y);
            double minSize = MinSizeDIP;

            double width, height;
            if (_isShiftPressed)
                width = height = Math.Max(Math.Max(rawWidth, rawHeight), minSize);
            else
            {
                width = Math.Max(rawWidth, minSize);
                height = Math.Max(rawHeight, minSize);
            }

            double drawingLeft = isRight ? drawingStartPoint.X : drawingStartPoint.X - width;
            double drawingTop = isBottom ? drawingStartPoint.Y : drawingStartPoint.Y - height;

            System.Windows.Point screenStart;
            System.Windows.Point screenEnd;
            try
            {
                // If either conversion fails, no property is written and the previous area stays.
                screenStart = GetWindow.PointToScreen(new Point(drawingLeft, drawingTop));
                screenEnd = GetWindow.PointToScreen(new Point(drawingLeft + width, drawingTop + height));
            }
            catch (InvalidOperationException)
            {
                return;
            }

            CaptureProperty.CaptureAreaWidth = width;
            CaptureProperty.CaptureAreaHeight = height;
            CaptureProperty.CaptureAreaLeft = drawingLeft;
            CaptureProperty.CaptureAreaTop = drawingTop;

            // The screen values truncate each converted corner, and the pixel size is the
            // difference between the two corners, so it follows the DPI scale of the window.
            CaptureProperty.CaptureLeft = (int)screenStart.X;
            CaptureProperty.CaptureTop = (int)screenStart.Y;
            CaptureProperty.CaptureWidth = (int)(screenEnd.X - screenStart.X);
            CaptureProperty.CaptureHeight = (int)(screenEnd.Y - screenStart.Y);

            // The radius is recomputed on every update from the area's window-unit size.
            CaptureProperty.CaptureAreaRadius = UtilMng.Instance.GetRadius(CaptureProperty.CaptureAreaWidth, CaptureProperty.CaptureAreaHeight, 0, 10);
        }

        public override void Cancel()
        {
            // The magnifier is disposed before the base cancel runs.
            _magnifierService?.Dispose();
            _magnifierService = null;
            base.Cancel();
        }

        public override void Dispose()
        {
            // The hook subscription is removed first so no more hook events are posted while the
            // rest is torn down.
            _subscription?.Dispose();
            _subscription = null;
            _magnifierService?.Dispose();
            _magnifierService = null;
            base.Dispose();
        }
    }
}
