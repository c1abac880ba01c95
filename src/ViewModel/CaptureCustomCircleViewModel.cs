/*
 * Drives a drag-to-select capture of a circular or elliptical screen area. Global keyboard and
 * mouse hook callbacks forward their work to the UI thread, where a left-button drag is tracked in
 * window coordinates, turned into a bounding rectangle and written to CaptureProperty both in
 * window units and in screen pixels. Holding Shift turns the drag into a circle whose diameter
 * follows the drag and shows a diameter line. An optional magnifier follows the cursor and snaps
 * to the ellipse outline while drawing. Releasing the button captures if an area was drawn and
 * otherwise cancels; Escape cancels and Enter captures.
 */
using ezCapture.Enums;
using ezCapture.Service;
using ezCapture.Service.KeyHook;
using Microsoft.Xaml.Behaviors;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ezCapture.Common;
using Image = System.Drawing.Image;
using Cursors = System.Windows.Input.Cursors;
using Keyboard = System.Windows.Input.Keyboard;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Media;
using System.Windows.Input.Manipulations;

namespace ezCapture.ViewModel
{
    /// <summary>
    /// Each position is kept twice: the origin* points are raw screen pixels from the hook, and the
    /// drawing* points are the same positions converted by PointFromScreen into window coordinates,
    /// from which all area geometry is computed.
    /// </summary>
    public class CaptureCustomCircleViewModel : BaseCaptureViewModel
    {
        /// <summary>
        /// Released in Dispose; until then every hook callback below keeps firing.
        /// </summary>
        private HookSubscription _subscription;

        /// <summary>
        /// Becomes true only on the first mouse move after a press, so a click without movement
        /// leaves it false and the release cancels instead of capturing.
        /// </summary>
        private bool isAreaDrawing;

        private System.Drawing.Point originStartPoint;
        private System.Windows.Point drawingStartPoint;
        private System.Windows.Point drawingEndPoint;
        private System.Drawing.Point originEndPoint;

        // 미리보기 우하단 확장 뷰 ON
        private bool showExpantion;
        private int expantionPositionX;
        private int expantionPositionY;
        private WriteableBitmap expantionImg;
        private MouseMagnifierService _magnifierService;

        /// <summary>
        /// The hook handlers run outside the UI thread, so each one only copies what it needs from
        /// the event and queues the real work through HookHost.InvokeOnUi.
        /// </summary>
        public CaptureCustomCircleViewModel()
        {
            _subscription = HookHost.Subscribe()
                .OnKeyDown(OnHostKeyDown)
                .OnKeyUp(OnHostKeyUp)
                .OnMouseMove(OnHostMouseMove)
                .OnMouseDown(OnHostMouseDown)
                .OnMouseUp(OnHostMouseUp);
        }

        public bool IsAreaDrawing
        {
            get => isAreaDrawing;
            set => SetProperty(ref isAreaDrawing, value);
        }

        public System.Drawing.Point OriginEndPoint
        {
            get => originEndPoint;
            // Plain setter without SetProperty, so changing it raises no change notification.
            set => originEndPoint = value;
        }

        public bool ShowExpantion
        {
            get => showExpantion;
            set => SetProperty(ref showExpantion, value);
        } 
        public int ExpantionPositionX
        {
            get => expantionPositionX;
            set => SetProperty(ref expantionPositionX, value);
        }
        public int ExpantionPositionY
        {
            get => expantionPositionY;
            set => SetProperty(ref expantionPositionY, value);
        }
        public WriteableBitmap ExpantionImg
        {
            get => expantionImg;
            set => SetProperty(ref expantionImg, value);
        }

        protected override void LoadedWindow()
        {
            base.LoadedWindow();
            // Runs after the base load step, so the magnifier setting is read each time the window
            // loads.
            InitMagnifier();
        }

        private void InitMagnifier()
        {
            ShowExpantion = SettingMng.Instance.Setting.ShowCustomSizeExpantionControl;

            if (ShowExpantion)
            {
                // A 40 by 40 BGRA bitmap at 96 DPI that is both bound through ExpantionImg and
                // handed to the magnifier service, which fills it with the magnified pixels.
                ExpantionImg = new WriteableBitmap(40, 40, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                _magnifierService = new MouseMagnifierService(ExpantionImg);
                _magnifierService.Start();
            } 
        }

        /// <summary>
        /// Places the magnifier preview to the right of and below the cursor, flipping to the left
        /// or above when the probe point lies off every screen. With offsets of 20 and a size of
        /// 120, a cursor at X 100 probes 245; if that is on screen the preview goes to X 120,
        /// otherwise to 100 - 140 = -40.
        /// </summary>
        private void ChangeExpantionPosition(Point windowPoint)
        {
            try
            {
                System.Drawing.Point cursorPoint = new System.Drawing.Point((int)windowPoint.X, (int)windowPoint.Y);

                if (ShowExpantion)
                {
                    int magnifierSize = Global.CaptureControlSizeExpantionWidthHeight;
                    int cursorWidth = Global.CaptureControlLocationExpantionX;
                    int cursorHeight = Global.CaptureControlLocationExpantionY;

                    var isContainDownX = UtilMng.Instance.IsContainScreenPoint(this.GetScreenPoint(cursorPoint.X + cursorWidth + magnifierSize + 5, cursorPoint.Y));
                    // The vertical probe and the upward placement both add cursorWidth on top of
                    // cursorHeight, giving the vertical direction a larger margin than the
                    // horizontal one.
                    var isContainDownY = UtilMng.Instance.IsContainScreenPoint(this.GetScreenPoint(cursorPoint.X, (int)(cursorPoint.Y + cursorHeight + magnifierSize + 5 + (double)cursorWidth)));

                    ExpantionPositionX = isContainDownX ? cursorPoint.X + cursorWidth : cursorPoint.X - (cursorWidth + magnifierSize);
                    ExpantionPositionY = isContainDownY ? cursorPoint.Y + cursorHeight : cursorPoint.Y - (cursorHeight + magnifierSize + (cursorWidth));
                }
            }
            catch (InvalidOperationException e)
            {
                Debug.Assert(false, e.Message);
            }

        }

        /// <summary>
        /// Seeds the cursor position, magnifier placement and MouseEffectPoint from the current
        /// cursor, so they are right before the hook reports its first move.
        /// </summary>
        protected override void ContentRenderedWindow()
        {
            base.ContentRenderedWindow();

            if (!IsWindowAttached)
                return;

            try
            {
                var mousePos = System.Windows.Forms.Cursor.Position;
                HandleMouseMoveOnUi(mousePos.X, mousePos.Y);
            }
            catch (InvalidOperationException e)
            {
                Debug.Assert(false, e.Message);
            }
        }

        /// <summary>
        /// 돋보기 커서 위치 업데이트
        /// </summary>
        private void UpdateMagnifierCenter()
        {
            // Also returns once the magnifier has been disposed on mouse up or Cancel, since the
            // field is then null.
            if (!ShowExpantion || _magnifierService == null)
                return;

            var cursorPos = System.Windows.Forms.Cursor.Position;

            int magX, magY;
            // Before drawing starts the magnifier centres on the cursor; while drawing it centres
            // on the point of the outline nearest the cursor's direction, using the screen-pixel
            // Capture* values written by UpdateDrawingArea.
            if (!IsAreaDrawing)
            {
                magX = cursorPos.X;
                magY = cursorPos.Y;
            }
            else
            {
                var projected = ProjectToEllipseEdge(cursorPos.X, cursorPos.Y);
                magX = projected.Item1;
                magY = projected.Item2;
            }

            _magnifierService.UpdateCenter(magX, magY);
        }

        /// <summary>
        /// 마우스 커서를 타원 테두리 위로 투영
        /// 타원 중심→커서 레이와 타원의 교점 계산
        /// </summary>
        private (int, int) ProjectToEllipseEdge(int screenX, int screenY)
        {
            // 타원 중심
            double circleCenterX = CaptureProperty.CaptureLeft + CaptureProperty.CaptureWidth / 2.0;
            double circleCenterY = CaptureProperty.CaptureTop + CaptureProperty.CaptureHeight / 2.0;
            double radiusX = CaptureProperty.CaptureWidth / 2.0;
            double radiusY = CaptureProperty.CaptureHeight / 2.0;

            // A zero-width or zero-height area would divide by zero below, so the cursor is
            // returned unchanged.
            if (radiusX <= 0 || radiusY <= 0)
                return (screenX, screenY);

            // 타원 중심 기준 상대 좌표
            double dx = screenX - circleCenterX;
            double dy = screenY - circleCenterY;

            // d is the normalised elliptical distance: 1 on the outline, below 1 inside, above 1
            // outside. Scaling the offset by 1/d slides the point along the centre-to-cursor ray
            // onto the outline. Example: area at 0,0 of 200 by 100 gives centre (100,50) and radii
            // 100 and 50; cursor (300,50) gives dx 200, d 2, t 0.5 and the result (200,50), the
            // right edge.
            double d = Math.Sqrt(dx / radiusX * (dx / radiusX) + dy / radiusY * (dy / radiusY));
            // Cursor exactly at the centre has no direction to project along.
            if (d <= 0)
                return (screenX, screenY);

            double t = 1.0 / d;
            double projX = circleCenterX + t * dx;
            double projY = circleCenterY + t * dy;

            return ((int)Math.Round(projX), (int)Math.Round(projY));
        }

        #region Diameter Line

        /// <summary>
        /// Window coordinates of a line from the drag start to the far side of the Shift-mode
        /// circle; set only in Shift mode.
        /// </summary>
        private double _diameterX1;
        public double DiameterX1
        {
            get => _diameterX1;
            set => SetProperty(ref _diameterX1, value);
        }

        private double _diameterY1;
        public double DiameterY1
        {
            get => _diameterY1;
            set => SetProperty(ref _diameterY1, value);
        }

        private double _diameterX2;
        public double DiameterX2
        {
            get => _diameterX2;
            set => SetProperty(ref _diameterX2, value);
        }

        private double _diameterY2;
        public double DiameterY2
        {
            get => _diameterY2;
            set => SetProperty(ref _diameterY2, value);
        }

        private bool _showDiameterLine;
        public bool ShowDiameterLine
        {
            get => _showDiameterLine;
            set => SetProperty(ref _showDiameterLine, value);
        }

        #endregion

        #region Shift Key

        /// <summary>
        /// Set and cleared by the Shift key hook events and read by UpdateDrawingArea.
        /// </summary>
        private bool _isShiftPressed;

        #endregion

        #region Mouse State

        /// <summary>
        /// Set on left press and cleared on release; it ignores repeated presses and decides when a
        /// move starts drawing.
        /// </summary>
        private bool _isMouseDown;

        #endregion

        #region Hook Host Event Handlers

        /// <summary>
        /// Escape and Enter are marked Handled; Shift is not, and only toggles the circle mode.
        /// </summary>
        private void OnHostKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            var key = e.KeyCode;

            if (key == Keys.Escape)
            {
                e.Handled = true;
                HookHost.InvokeOnUi(Cancel);
            }
            else if (key == Keys.Enter)
            {
                e.Handled = true;
                HookHost.InvokeOnUi(Capture);
            }
            else if (key == Keys.ShiftKey || key == Keys.LShiftKey || key == Keys.RShiftKey)
            {
                HookHost.InvokeOnUi(SetShiftPressed);
            }
        }

        private void OnHostKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey)
            {
                HookHost.InvokeOnUi(ClearShiftPressed);
            }
        }

        /// <summary>
        /// Coordinates are read here on the hook thread and captured by value in the closure.
        /// </summary>
        private void OnHostMouseMove(object sender, MouseHookEventArgs e)
        {
            int x = e.X;
            int y = e.Y;

            // 실행되면, 드래그 시작, Area 그리기 시작
            HookHost.InvokeOnUi(() => HandleMouseMoveOnUi(x, y));
        }

        private void OnHostMouseDown(object sender, MouseHookEventArgs e)
        {
            // Only the left button is handled; other buttons are left untouched.
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            e.Handled = true;

            int x = e.X;
            int y = e.Y;

            // 마우스 클릭시 드래그 초기화 - Mouse Down
            HookHost.InvokeOnUi(() => HandleMouseDownOnUi(x, y));
        }

        private void OnHostMouseUp(object sender, MouseHookEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            e.Handled = true;

            // Mouse Up으로 영역 지정 종료
            HookHost.InvokeOnUi(HandleMouseUpOnUi);
        }

        /// <summary>
        /// Order matters: drawingEndPoint must be updated before UpdateDrawingArea, and
        /// UpdateDrawingArea must write the Capture* screen values before UpdateMagnifierCenter
        /// projects onto them.
        /// </summary>
        private void HandleMouseMoveOnUi(int x, int y)
        {
            if (!IsWindowAttached)
                return;

            try
            {
                var cursorPos = GetWindow.PointFromScreen(new Point(x, y));
                // MouseEffectPoint is the cursor in window coordinates rounded to whole units,
                // while OriginEndPoint keeps the unconverted screen pixels.
                CaptureProperty.MouseEffectPoint = new System.Drawing.Point((int)Math.Round(cursorPos.X), (int)Math.Round(cursorPos.Y));
                OriginEndPoint = new System.Drawing.Point(x, y);

                ChangeExpantionPosition(new Point(cursorPos.X, cursorPos.Y));

                drawingEndPoint = new Point(cursorPos.X, cursorPos.Y);

                // 마우스 다운 상태 + 아직 영역 그리기 전이면 → 드래그 영역 시작
                if (_isMouseDown && !IsAreaDrawing)
                {
                    IsAreaDrawing = true;
                    // Forces a layout pass right after IsAreaDrawing switches on, before the area
                    // is first sized.
                    GetWindow?.UpdateLayout();
                }

                UpdateDrawingArea();
                UpdateMagnifierCenter();
            }
            catch (InvalidOperationException e)
            {
                Debug.Assert(false, e.Message);
            }
        }

        private void HandleMouseDownOnUi(int x, int y)
        {
            if (!IsWindowAttached)
                return;

            // A second press while one is already active is ignored, so the drag start cannot be
            // reset mid-drag.
            if (_isMouseDown)
                return;

            try
            {
                originStartPoint = new System.Drawing.Point(x, y);
                // Start and end coincide, so the first move measures the drag from this point.
                originEndPoint = originStartPoint;

                var cursorPos = GetWindow.PointFromScreen(new Point(x, y));
                drawingStartPoint = new Point(cursorPos.X, cursorPos.Y);
                drawingEndPoint = drawingStartPoint;

                _isMouseDown = true;
                ChangeExpantionPosition(drawingStartPoint);

                // 돋보기 중심 갱신
                UpdateMagnifierCenter();
            }
            catch (InvalidOperationException e)
            {
                Debug.Assert(false, e.Message);
            }

        }

        private void HandleMouseUpOnUi()
        {
            // Cleared first so that both the cancel and capture paths leave the next press free to
            // start a new drag.
            _isMouseDown = false;

            // 영역을 그리지 않은 채 마우스 업 -> 캡쳐 취소
            if (!IsAreaDrawing)
            {
                // A press and release with no movement in between cancels the capture.
                Cancel();
                return;
            }

            IsAreaDrawing = false;
            ShowDiameterLine = false;

            // Disposed and nulled before Capture, which also makes any later UpdateMagnifierCenter
            // call return early.
            _magnifierService?.Dispose();
            _magnifierService = null;

            Capture();
        }

        /// <summary>
        /// Recomputes at once with the last known end point, so pressing or releasing Shift
        /// mid-drag switches between ellipse and circle without moving the mouse.
        /// </summary>
        private void SetShiftPressed()
        {
            _isShiftPressed = true;
            UpdateDrawingArea();
            UpdateMagnifierCenter();
        }

        private void ClearShiftPressed()
        {
            _isShiftPressed = false;
            UpdateDrawingArea();
            UpdateMagnifierCenter();
        }

        #endregion

        private void UpdateDrawingArea()
        {
            // Runs only while a drag is drawing and the capture type is Drag_Circle; otherwise
            // CaptureProperty keeps its previous values.
            if (!IsAreaDrawing || CaptureProperty.CaptureType != EnumCaptureType.Drag_Circle)
                return;

            double captureSize = MinSizeDIP;
            double width, height, left, top;

            if (_isShiftPressed)
            {
                // 드래그 방향 벡터
                double deltaX = drawingEndPoint.X - drawingStartPoint.X;
                double deltaY = drawingEndPoint.Y - drawingStartPoint.Y;
                // Example: start (100,100) and end (130,140) give delta (30,40) and length 50;
                // with a minimum up to 50 the diameter is 50, direction (0.6,0.8), centre
                // (115,120), square at 90,95 of size 50, and the circle passes through both start
                // and end.
                double dragLength = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

                // 지름 = 드래그 거리, 최소 크기 보장
                double diameter = Math.Max(dragLength, captureSize);
                double radius = diameter / 2;

                // 정규화된 드래그 방향
                double dirX, dirY;
                if (dragLength > 0)
                {
                    dirX = deltaX / dragLength;
                    dirY = deltaY / dragLength;
                }
                else
                {
                    // A zero-length drag has no direction, so the minimum-size circle extends to
                    // the right of the start point.
                    dirX = 1;
                    dirY = 0;
                }

                // 원 중심 = drawingStartPoint + direction * radius
                double centerX = drawingStartPoint.X + dirX * radius;
                double centerY = drawingStartPoint.Y + dirY * radius;

                // CaptureArea = 정사각 Rect
                width = diameter;
                height = diameter;
                left = centerX - radius;
                top = centerY - radius;

                // Diameter Line 좌표 (DIP 단위, 눈에 보이는 방향 = 드래그 방향)
                DiameterX1 = drawingStartPoint.X;
                DiameterY1 = drawingStartPoint.Y;
                DiameterX2 = drawingStartPoint.X + dirX * diameter;
                DiameterY2 = drawingStartPoint.Y + dirY * diameter;
                ShowDiameterLine = true;
            }
            else
            {
                // 기본 너비/높이와 최소 캡쳐 사이즈를 계산하여 CaptureArea 크기 설정
                ShowDiameterLine = false;
                // The rectangle stays anchored at the start point and grows toward the end point,
                // with each side at least MinSizeDIP. With a minimum of 10, start (100,100) and
                // end (60,130) give width 40, height 30, left 60 and top 100.
                bool isEndPointRight = drawingEndPoint.X >= drawingStartPoint.X;
                bool isEndPointDown = drawingEndPoint.Y >= drawingStartPoint.Y;
                double defaultWidth = Math.Abs(drawingEndPoint.X - drawingStartPoint.X);
                double defaultHeight = Math.Abs(drawingEndPoint.Y - drawingStartPoint.Y);

                width = Math.Max(defaultWidth, captureSize);
                height = Math.Max(defaultHeight, captureSize);
                left = isEndPointRight ? drawingStartPoint.X : drawingStartPoint.X - width;
                top = isEndPointDown ? drawingStartPoint.Y : drawingStartPoint.Y - height;
            }

            System.Windows.Point startPoint, endPoint;
            try
            {
                // Converting the two opposite corners to screen pixels includes any display
                // scaling; if the window is not connected to a presentation source PointToScreen
                // throws and the update is dropped, leaving the earlier CaptureProperty values.
                startPoint = GetWindow.PointToScreen(new Point(left, top));
                endPoint = GetWindow.PointToScreen(new Point(left + width, top + height));
            }
            catch (InvalidOperationException e)
            {
                Debug.Assert(false, e.Message);
                return;
            }

            // CaptureArea* hold the window-coordinate rectangle, while the Capture* values below
            // are screen pixels truncated to whole numbers.
            CaptureProperty.CaptureAreaWidth = width;
            CaptureProperty.CaptureAreaHeight = height;
            CaptureProperty.CaptureAreaLeft = left;
            CaptureProperty.CaptureAreaTop = top;

            CaptureProperty.CaptureLeft = (int)startPoint.X;
            CaptureProperty.CaptureTop = (int)startPoint.Y;
            CaptureProperty.CaptureWidth = (int)(endPoint.X - startPoint.X);
            CaptureProperty.CaptureHeight = (int)(endPoint.Y - startPoint.Y);

            CaptureProperty.CaptureAreaRadius = UtilMng.Instance.GetMaximumRadius(CaptureProperty.CaptureAreaWidth, CaptureProperty.CaptureAreaHeight, 0);
        }

        /// <summary>
        /// The magnifier is stopped before the base cancel logic runs.
        /// </summary>
        public override void Cancel()
        {
            _magnifierService?.Dispose();
            _magnifierService = null;
            base.Cancel();
        }

        /// <summary>
        /// Releases the hook subscription, then the magnifier, then the base resources; the null
        /// checks let Dispose run after Cancel, after a completed capture or more than once.
        /// </summary>
        public override void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
            _magnifierService?.Dispose();
            _magnifierService = null;
            base.Dispose();
        }
    }
}
