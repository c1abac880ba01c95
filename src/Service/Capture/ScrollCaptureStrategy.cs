/*
 * Runs a scrolling capture. A modal overlay lets the user pick a region. The ExecuteCapture
 * handler then repeatedly grabs that region, sends a mouse-wheel scroll and hands each fragment to
 * ScrollImageStitcher, which grows one combined bitmap. The loop stops when the combined image
 * stops changing, after repeated stitch failures, on an exception once something has been
 * captured, or when the Escape key hook clears _isScrolling. While it runs, the cursor is confined
 * to the region and shown as a custom scroll cursor, and the Closed handler brings the app windows
 * back and restores the cursor.
 */
using System.Windows.Input;

using Cursor = System.Windows.Input.Cursor;

namespace ezCapture.Service.Capture
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows;
    using ezCapture.Common;
    using ezCapture.DataContext;
    using ezCapture.Enums;
    using ezCapture.Service.Image;
    using ezCapture.Service.KeyHook;
    using ezCapture.View;
    using ezCapture.ViewModel;
    using static ezCapture.Common.Win32Api;
    using Image = System.Drawing.Image;
    using MouseEventArgs = System.Windows.Input.MouseEventArgs;

    public class ScrollCaptureStrategy : ICaptureStrategy
    {
        /// <summary>
        /// Holds the key-hook subscription only while a capture loop runs; the finally block
        /// disposes it and sets this back to null.
        /// </summary>
        private KeyHook.HookSubscription? _subscription;

        private readonly ScrollImageStitcher _stitcher;
        public EnumCaptureType CaptureType => EnumCaptureType.Scroll;

        /// <summary>
        /// Set before the loop and cleared by KeyHook_KeyDown from the hook callback or by the
        /// loop's exit paths; volatile so the while condition rereads it on every pass.
        /// </summary>
        private volatile bool _isScrolling; // 스크롤 활성 여부
        public ScrollCaptureStrategy(ScrollImageStitcher stitcher)
        {
            _stitcher = stitcher;
        }

        public void Execute(TriggerSourceEnum source, Action<CaptureResultContext>? onComplete)
        {
            CaptureScrollWindow captureScrollWindow = new CaptureScrollWindow();

            if (captureScrollWindow.DataContext is not CaptureScrollViewModel viewModel)
            {
                return;
            }

            viewModel.SetWindow(captureScrollWindow);

            // The using disposes the resource stream at the end of Execute, after ShowDialog
            // returns, while the Cursor built from it is disposed in the Closed handler.
            using var cursorStream = System.Windows.Application.GetResourceStream(new Uri("/Resources/Images/scroll-cursor.cur", UriKind.Relative)).Stream;
            var scrollCursor = new Cursor(cursorStream);
            Mouse.OverrideCursor = scrollCursor;

            CaptureResultContext captureData = new CaptureResultContext()
            {
                CaptureResultType = EnumCaptureResultType.None,
                CaptureType = EnumCaptureType.Scroll
            };

            viewModel.CaptureProperty.CaptureType = CaptureType;

            viewModel.CancelCapture += (sender, e) =>
            {
                captureScrollWindow?.Close();
            };

            // Every Close call below raises this, as does a user close, so it is the one place the
            // override cursor is cleared and the scroll cursor disposed.
            captureScrollWindow.Closed += (sender, e) => 
            {
                App.Instance.AppWindowsShow();
                Mouse.OverrideCursor = null;
                scrollCursor.Dispose();
            };

            // The handler is async void and runs synchronously up to its first await. Because the
            // window is only hidden, ShowDialog keeps running until one of the Close calls below.
            viewModel.ExecuteCapture += async (sender, e) =>
            {
                // A zero or negative width or height means no region was chosen, so the result is
                // Canceled and nothing is grabbed.
                if (viewModel.CaptureProperty.CaptureWidth <= 0 || viewModel.CaptureProperty.CaptureHeight <= 0)
                {
                    captureData.CaptureResultType = EnumCaptureResultType.Canceled;
                    captureScrollWindow?.Close();

                    return;
                }

                // Hiding rather than closing keeps ShowDialog's modal loop alive and keeps the
                // overlay out of the grabbed fragments.
                captureScrollWindow.Hide();
                
                // 스코프를 벗어나도 지역변수는 유지되다가 finally 에서 정리
                Bitmap? capture = null;

                // Declared outside the try so the finally can dispose the subscription even if a
                // later setup step fails.
                HookSubscription? localSub = null;

                try
                {
                    // ▼▼▼ 구독은 try 안에서 생성  
                    localSub = HookHost.Subscribe()
                        .OnKeyDown(KeyHook_KeyDown);

                    _subscription = localSub; // 외부 필드도 채워주고
                    try
                    {
                        _isScrolling = true;

                        _stitcher.Reset(); // 이전 캡처 잔여 반영 방지

                        captureData.CaptureDtm = DateTime.Now;
                        captureData.Name = captureData.CaptureDtm.ToString("yyyy_MMdd_HHmmss");
                        captureData.Width = viewModel.CaptureProperty.CaptureWidth;
                        captureData.Height = viewModel.CaptureProperty.CaptureHeight;
                        captureData.Left = viewModel.CaptureProperty.CaptureLeft;
                        captureData.Top = viewModel.CaptureProperty.CaptureTop;
                        captureData.TriggerSource = source;
                        // Confines the mouse pointer to the capture region; e.g. Left 100, Top 50,
                        // Width 800, Height 600 gives the rectangle from 100,50 to 900,650.
                        var clipRect = new Win32Api.Rect(captureData.Left, captureData.Top, captureData.Left + captureData.Width, captureData.Top + captureData.Height);
                        Win32Api.ClipCursor(ref clipRect);

                        // Collecting first gives a lower baseline for the memory check inside the
                        // loop.
                        GC.Collect();

                        Process currentProcess = Process.GetCurrentProcess();
                        // Baseline private memory in whole megabytes by integer division. The loop
                        // forces a collection once usage exceeds 1.5 times this, e.g. above 300 MB
                        // for a 200 MB baseline.
                        long basePrivateMemory = currentProcess.PrivateMemorySize64 / 1024 / 1024;

                        // Counts consecutive passes in which the stitcher returned null; reset
                        // after any successful stitch.
                        int errCnt = 0;

                        while (_isScrolling)
                        {
                            try
                            {
                                Thread.Sleep(100); // 또는 로딩 감지식 대기

                                // Each pass grabs the same screen rectangle, whose content has
                                // moved because of the previous SendInputs call.
                                using (var fragmentCapture = ScreenCaptureHelper.CaptureToBitmap(captureData.Width, captureData.Height, captureData.Left, captureData.Top))
                                {
                                    // The stitcher gets a clone of the running result, so capture
                                    // stays intact for the comparison below; on the first pass
                                    // capture is null and so is the clone.
                                    using (var combined = await _stitcher.CombineImagesAsync(capture?.Clone() as Bitmap, fragmentCapture ))
                                    {
                                        // When CompareImages reports that the new result matches
                                        // the previous one, the last scroll added nothing and the
                                        // loop ends. The null checks keep the first pass from
                                        // stopping here.
                                        if (UtilMng.Instance.CompareImages(combined, capture) && combined != null && capture != null)
                                        {
                                            break;
                                        }

                                        if (combined == null)
                                        {
                                            // Post-increment: errCnt values 0 through 9 retry,
                                            // giving up to ten retries with a 300 ms pause. The
                                            // eleventh null ends the loop, and continue skips the
                                            // scroll so the same position is grabbed again.
                                            if (errCnt++ < 10)
                                            {
                                                // 재시도
                                                Thread.Sleep(300);
                                                continue;
                                            }

                                            break; // 아무 변화도 없으므로 종료
                                        }

                                        errCnt = 0; // 오류 초기화

                                        // combined is disposed by its using block, so the running
                                        // result keeps its own clone and the previous one is
                                        // released first.
                                        capture?.Dispose();
                                        capture = combined.Clone() as Bitmap;
                                    }
                                }

                                currentProcess = Process.GetCurrentProcess();
                                if ((currentProcess.PrivateMemorySize64 / 1024 / 1024) > (basePrivateMemory * 1.5))
                                {
                                    GC.Collect();
                                }

                                // -240 is two wheel notches of 120 each, and a negative delta
                                // scrolls toward the bottom of the page.
                                Thread.Sleep(150);
                                SendInputs(-240);
                            }
                            catch (Exception)
                            {
                                // An exception before anything was captured is rethrown to the
                                // outer catch and reported as an error; after that, the loop just
                                // stops and the partial image is kept.
                                if (capture == null)
                                {
                                    throw;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        _isScrolling = false;
                        Win32Api.ClipCursor(IntPtr.Zero);

                        captureData.CaptureSource = ImageConversionHelper.ConvertBitmapToBitmapSource(capture);
                        captureData.CaptureResultType = captureData.CaptureSource == null ? EnumCaptureResultType.Error : EnumCaptureResultType.Success;

                        // Disposed and nulled here so the finally's Dispose call has nothing left
                        // to release.
                        capture?.Dispose();
                        capture = null;

                        // Closing ends the modal ShowDialog in Execute and raises the Closed
                        // handler that restores the cursor and app windows.
                        captureScrollWindow.Close();

                        onComplete?.Invoke(captureData);
                    }
                    catch (Exception ex)
                    {
                        // Failures in setup, the loop or the conversion land here. The pointer is
                        // released, the status becomes Error, and the message with its stack trace
                        // is shown in a non-modal box.
                        Win32Api.ClipCursor(IntPtr.Zero);
                        _isScrolling = false;
                        captureData.CaptureResultType = EnumCaptureResultType.Error;
                        captureScrollWindow?.Close();

                        var msgBox = new View.CustomControl.CustomMessageBoxWindow("Error:" + ex.Message + "\n" + ex.StackTrace, View.CustomControl.CustomMessageBoxWindow.MessageBoxMode.Ok);
                        msgBox.Show();
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when subscribing to the hook fails or the inner catch itself
                    // throws.
                    captureData.CaptureResultType = EnumCaptureResultType.Error;
                    captureScrollWindow?.Close();

                    var msgBox = new View.CustomControl.CustomMessageBoxWindow("Error:" + ex.Message + "\n" + ex.StackTrace, View.CustomControl.CustomMessageBoxWindow.MessageBoxMode.Ok);
                    msgBox.Show();
                }
                finally
                {
                    capture?.Dispose();  // ▼▼▼ 늦게 생성돼도 항상 닫힘

                    // Disposing the subscription detaches the Escape handler, and the nested
                    // finally clears the field even if Dispose throws.
                    if (localSub != null)
                    {
                        try
                        {
                            localSub.Dispose();
                        }
                        finally
                        {
                            _subscription = null;
                        }
                    }
                }
            };


            // Blocks until one of the Close calls above runs or the user closes the window.
            bool? result = captureScrollWindow.ShowDialog();

            // A result already reported by ExecuteCapture is not overwritten with Canceled.
            if (result != true && captureData.CaptureResultType == EnumCaptureResultType.None)
            {
                captureData.CaptureResultType = EnumCaptureResultType.Canceled;

                Mouse.OverrideCursor = null;
                return;
            }
        }

        // Esc 키 입력 시 스크롤 캡처를 중지한다.
        private void KeyHook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                _isScrolling = false;
            }
        }

        
        /// <summary>
        /// Injects one synthetic mouse-wheel event through SendInput and returns true only when the
        /// system reports that every input in the array was inserted.
        /// </summary>
        public bool SendInputs(int delta)
        {
            // The cast to uint keeps the two's-complement bits of a negative delta, which the
            // wheel field reads back as signed; -240 becomes 0xFFFFFF10.
            var inputs = new Win32Api.Input[]
            {
                new Win32Api.Input()
                {
                    Type = InputType.InputMouse,
                    Data = new InputUnion
                    {
                        Mouse = new MouseInput
                        {
                            dwFlags = MouseEventFlags.MOUSEEVENTF_WHEEL,
                            mouseData =  (uint)delta
                        }
                    }
                }
            };

            uint nInputs = (uint)inputs.Length; // 구조체 배열의 길이(가변적이므로)
            // The size argument is the marshalled size of one Input structure, which SendInput
            // uses to step through the array.
            return Win32Api.SendInput(nInputs, inputs, Marshal.SizeOf(typeof(Win32Api.Input))) == nInputs;
        }

    }
}
