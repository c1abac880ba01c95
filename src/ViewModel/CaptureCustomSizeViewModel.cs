/*
 * Lets the user drag out a rectangular capture area using global mouse and keyboard hooks, with an
 * optional 40×40 magnifier centred on the cursor. Hook callbacks copy event data and post work to
 * the UI thread through HookHost.InvokeOnUi, where the drag state lives. A left press fixes the
 * anchor, the first move while pressed starts drawing, and each move rewrites the area in
 * CaptureProperty in window units and in screen pixels. Releasing captures a drawn area and
 * cancels a plain click; Escape cancels, Enter captures, and Shift forces a square.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ezCapture.Common;
using ezCapture.Enums;

namespace ezCapture.ViewModel
{
    public class CaptureCustomSizeViewModel : BaseCaptureViewModel
    {
        /// <summary>
        /// Hook registration made in the constructor and released in Dispose.
        /// </summary>
        private Service.KeyHook.HookSubscription? _subscription;
        /// <summary>
        /// True from the first move after a left press until its release; area updates are skipped
        /// while it is false.
        /// </summary>
        private bool isAreaDrawing;
        private System.Drawing.Point originStartPoint;
        /// <summary>
        /// Press point in window coordinates; it is the fixed corner of the rectangle.
        /// </summary>
        private System.Windows.Point drawingStartPoint;
        /// <summary>
        /// Latest cursor point in window coordinates.
        /// </summary>
        private System.Windows.Point drawingEndPoint;

        /// <summary>
        /// Latest cursor position in screen pixels, exposed without change notification.
        /// </summary>
        private System.Drawing.Point originEndPoint;
        private bool showExpantion;
        private int expantionPositionX;
        private int expantionPositionY;
        private WriteableBitmap expantionImg;
        /// <summary>
        /// Exists only when the magnifier setting is on, and is nulled on release, Cancel and
        /// Dispose, so each use checks it first.
        /// </summary>
        private Service.MouseMagnifierService _magnifierService;

        /// <summary>
        /// Mirrors Shift from the key hook and forces a square area while it is set.
        /// </summary>
        private bool _isShiftPressed;
        /// <summary>
        /// Set between a left press and its release; it starts drawing on the next move and blocks
        /// a second press.
        /// </summary>
        private bool _isMouseDown;

        public CaptureCustomSizeViewModel()
        {
            // Hook events may come before the window is attached, so the move and press handlers
            // check IsWindowAttached.
            _subscription = Service.KeyHook.HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown)
                .OnKeyUp(OnHostKeyUp)
                .OnMouseMove(OnHostMouseMove)
                .OnMouseDown(OnHostMouseDown)
                .OnMouseUp(OnHostMouseUp);
        }

        public bool IsAreaDrawing { get => isAreaDrawing; set => SetProperty(ref isAreaDrawing, value); }
        public System.Drawing.Point OriginEndPoint { get => originEndPoint; set => originEndPoint = value; }
        public bool ShowExpantion { get => showExpantion; set => SetProperty(ref showExpantion, value); }
        public int ExpantionPositionX { get => expantionPositionX; set => SetProperty(ref expantionPositionX, value); }
        public int ExpantionPositionY { get => expantionPositionY; set => SetProperty(ref expantionPositionY, value); }
        public WriteableBitmap ExpantionImg { get => expantionImg; set => SetProperty(ref expantionImg, value); }

        protected override void LoadedWindow()
        {
            base.LoadedWindow();
            InitMagnifier();
        }

        private void InitMagnifier()
        {
            // The magnifier exists only when this setting is on; otherwise ShowExpantion is false
            // and every magnifier update is skipped.
            ShowExpantion = Service.SettingMng.Instance.Setting.ShowCustomSizeExpantionControl;

            if (ShowExpantion)
            {
                // A 40×40 Bgra32 bitmap at 96 DPI is handed to the magnifier service and bound
                // through ExpantionImg.
                ExpantionImg = new WriteableBitmap(40, 40, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                _magnifierService = new Service.MouseMagnifierService(ExpantionImg);
                _magnifierService.Start();
            }
        }

        /// <summary>
        /// Puts the magnifier beside the cursor and moves it to the left or above when a probe
        /// point past it is not on any screen. For example, with a size of 100 and an offset of 20,
        /// a cursor at x=500 probes 625 and places X at 520 if it fits, else at 380. The vertical
        /// case adds a further 40.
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
                // A failed conversion leaves the last magnifier position in place.
                return;
            }
        }

        /// <summary>
        /// Runs the move handler once with the current cursor so the view is placed before any hook
        /// move arrives.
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

        #region Hook handlers

        /// <summary>
        /// Called on the hook thread; it marks the key handled and posts the matching action to the
        /// UI thread.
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
                // Shift re-runs the area calculation at once so the square toggles without moving
                // the mouse.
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
            // Copies the coordinates to locals before posting, so the lambda does not hold the
            // event args.
            int x = e.X, y = e.Y;
            Service.KeyHook.HookHost.InvokeOnUi(() => HandleMouseMoveOnUi(x, y));
        }

        private void OnHostMouseDown(object? sender, Service.KeyHook.MouseHookEventArgs e)
        {
            // Only the left button starts or ends a drag; other buttons are left unhandled.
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
                // Stores the cursor in window units, rounded, for the mouse effect.
                CaptureProperty.MouseEffectPoint = new System.Drawing.Point((int)Math.Round(position.X), (int)Math.Round(position.Y));
                OriginEndPoint = new System.Drawing.Point(x, y);

                ChangeExpantionPosition(new Point(position.X, position.Y));

                drawingEndPoint = new Point(position.X, position.Y);

                // A drag starts only when the mouse moves while pressed, so a plain click never
                // yields an area. Layout is updated immediately after the flag flips.
                if (_isMouseDown && !IsAreaDrawing)
                {
                    IsAreaDrawing = true;
                    w?.UpdateLayout();
                }

                UpdateDrawingArea();

                if (ShowExpantion && _magnifierService != null)
                {
                    // This magnifier is centred on the raw cursor in screen pixels, even while
                    // drawing.
                    _magnifierService.UpdateCenter(x, y);
                }
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        private void HandleMouseDownOnUi(int x, int y)
        {
            if (!IsWindowAttached) return;
            // Ignores a repeated press so the anchor stays put during a drag.
            if (_isMouseDown) return;

            try
            {
                var window = GetWindow;

                originStartPoint = new System.Drawing.Point(x, y);
                originEndPoint = originStartPoint;
                Point position = window.PointFromScreen(new Point(x, y));
                drawingStartPoint = new Point(position.X, position.Y);
                // End equals start, so the area has zero raw size until the next move.
                drawingEndPoint = drawingStartPoint;

                _isMouseDown = true;

                ChangeExpantionPosition(new Point(position.X, position.Y));

                if (ShowExpantion && _magnifierService != null)
                {
                    _magnifierService.UpdateCenter(x, y);
                }
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        /// <summary>
        /// A release without a drag cancels. After a drag, drawing stops and the magnifier is
        /// disposed before Capture.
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

        private void SetShiftPressed() { _isShiftPressed = true; UpdateDrawingArea(); }
        private void ClearShiftPressed() { _isShiftPressed = false; UpdateDrawingArea(); }

        #endregion

        /// <summary>
        /// Acts only while drawing in Drag_Rect mode. The anchor stays fixed, each side is at least
        /// MinSizeDIP, and Shift uses the larger side for both. For example, start (100,100), end
        /// (160,70) and a minimum of 10 give 60×30 at left 100, top 70; with Shift the area is
        /// 60×60 at left 100, top 40.
        /// </summary>
        private void UpdateDrawingArea()
        {
            if (IsAreaDrawing is false || CaptureProperty.CaptureType != EnumCaptureType.Drag_Rect)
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
                screenStart = GetWindow.PointToScreen(new Point(drawingLeft, drawingTop));
                screenEnd = GetWindow.PointToScreen(new Point(drawingLeft + width, drawingTop + height));
            }
            catch (InvalidOperationException)
            {
                // If conversion fails, nothing is written and the last area remains.
                return;
            }

            CaptureProperty.CaptureAreaWidth = width;
            CaptureProperty.CaptureAreaHeight = height;
            CaptureProperty.CaptureAreaLeft = drawingLeft;
            CaptureProperty.CaptureAreaTop = drawingTop;

            // Screen values truncate the converted corners; the width and height come from their
            // difference, so they follow the window's DPI scale.
            CaptureProperty.CaptureLeft = (int)screenStart.X;
            CaptureProperty.CaptureTop = (int)screenStart.Y;
            CaptureProperty.CaptureWidth = (int)(screenEnd.X - screenStart.X);
            CaptureProperty.CaptureHeight = (int)(screenEnd.Y - screenStart.Y);
        }

        public override void Cancel()
        {
            // Disposes the magnifier before the base cancel.
            _magnifierService?.Dispose();
            _magnifierService = null;
            base.Cancel();
        }

        public override void Dispose()
        {
            // Unsubscribes from the hooks before disposing the magnifier and the base.
            _subscription?.Dispose();
            _subscription = null;
            _magnifierService?.Dispose();
            _magnifierService = null;
            base.Dispose();
        }
    }
}
