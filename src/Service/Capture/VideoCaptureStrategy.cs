/*
 * Runs a screen recording session in two modal steps. First a VideoIndicatorWindow is shown while
 * audio devices are enumerated, then a CaptureVideoWindow where the region is chosen and recording
 * runs. The view model is handed out through the _setVideoViewModel callback and withdrawn with
 * null when the session ends. The ExecuteCapture handler fills a CaptureResultContext, builds a
 * thumbnail from the first frame and marks the result Success, Wait or Error before calling
 * onComplete. CancelCapture stops an active recording first, and the recording hotkey is
 * registered once the window renders and unregistered when ShowDialog returns.
 */
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service.Image;
using ezCapture.View;
using ezCapture.ViewModel;
using System;

namespace ezCapture.Service.Capture
{
    using System.Windows;
    using ezCapture.Common;
    using Path = System.IO.Path;
    using File = System.IO.File;

    public class VideoCaptureStrategy : ICaptureStrategy
    {
        /// <summary>
        /// Receives the live view model at the start of Execute and null when the session ends; it
        /// may itself be null, hence the ?.Invoke calls.
        /// </summary>
        private readonly Action<CaptureVideoViewModel?>? _setVideoViewModel;
        public EnumCaptureType CaptureType => EnumCaptureType.Video;

        public VideoCaptureStrategy(Action<CaptureVideoViewModel?>? setVideoViewModel)
        {
            _setVideoViewModel = setVideoViewModel;
        }

        public void Execute(TriggerSourceEnum source, Action<CaptureResultContext>? onComplete)
        {
            CaptureVideoWindow captureVideo = new CaptureVideoWindow();


            if (captureVideo.DataContext is not CaptureVideoViewModel viewModel)
            {
                return;
            }

            _setVideoViewModel?.Invoke(viewModel);
            viewModel.SetWindow(captureVideo);

            CaptureResultContext captureData = new CaptureResultContext()
            {
                CaptureResultType = EnumCaptureResultType.None,
                CaptureType = EnumCaptureType.Video
            };

            // ── 오디오 장치 열거 전 진행표시 팝업 ──
            var indicator = new VideoIndicatorWindow();
            UtilMng.Instance.CenterWindowOnMonitor(indicator, CaptureService.Instance.MainWindowRef);

            // Shared with the indicator callbacks: the cancel action below sets cancelled, the
            // ContentRendered handler sets audioDevices, and both are read after
            // indicator.ShowDialog returns.
            bool cancelled = false;
            List<string>? audioDevices = null;

            viewModel.SetIndicatorPhase(() =>
            {
                cancelled = true;
                if (indicator.IsVisible) indicator.Close();
            });

            // Enumeration starts only after the indicator has rendered, so the popup is visible
            // while it waits. A failure leaves audioDevices null rather than ending the session.
            indicator.ContentRendered += async (_, _) =>
            {
                try
                {
                    audioDevices = await CaptureService.Instance.GetAudioDevice();
                }
                catch
                {
                    audioDevices = null;
                }
                finally
                {
                    // When canceled, the cancel action has already closed the indicator, so it is
                    // not closed a second time.
                    if (!cancelled && indicator.IsVisible)
                        indicator.Close();
                }
            };

            // Blocks until the indicator is closed, either by the enumeration finishing or by the
            // cancel action.
            indicator.ShowDialog();

            viewModel.ClearIndicatorPhase();

            // 사용자가 Esc 등으로 캔슬한 경우 → 프래그앤드롭 창 띄우지 않고 종료
            if (cancelled)
            {
                // The recording window is never shown on this path, so the view model is disposed
                // here and the callback is given null.
                viewModel.Dispose();
                captureVideo = null!;
                _setVideoViewModel?.Invoke(null);
                App.Instance.AppWindowsShow();
                return;
            }

            viewModel.PreloadedAudioDevices = audioDevices;

            captureVideo.Closed += (sender, e) => 
            {

            };

            viewModel.CaptureProperty.CaptureType = CaptureType;

            viewModel.CancelCapture += (sender, e) =>
            {
                // An active recording is stopped before the app windows return and the window
                // closes.
                if (viewModel.IsRecording)
                {
                    viewModel.IsRecording = false;
                    CaptureService.Instance.StopVideoProcess();
                }

                _setVideoViewModel?.Invoke(null);
                App.Instance.AppWindowsShow();
                captureVideo?.Close();
            };

            viewModel.ExecuteCapture += (sender, e) =>
            {
                try
                {
                    // Only VideoCaptureEventArgs carry the output path; other arguments return
                    // early, and the finally still closes the window.
                    if (e is not VideoCaptureEventArgs captureEvent)
                    {
                        return;
                    }

                    captureEvent.Video.CaptureResult = captureData;
                    captureVideo?.Hide();

                    captureData.Name = captureEvent.Video.OutputFullPath;

                    captureData.CaptureDtm = System.DateTime.Now;

                    captureData.Width = viewModel.CaptureProperty.CaptureWidth;
                    captureData.Height = viewModel.CaptureProperty.CaptureHeight;
                    captureData.Left = viewModel.CaptureProperty.CaptureLeft;
                    captureData.Top = viewModel.CaptureProperty.CaptureTop;
                    captureData.TriggerSource = source;

                    // 결과 복사만 녹화 중에 완료되므로 여기서는 변환 경로(mkv 우선)로 썸네일만 생성
                    string mkvCandidate = Path.ChangeExtension(captureEvent.Video.OutputFullPath, ".mkv");
                    // With no .mkv next to the output, the output file itself is used, e.g. a.mp4
                    // is read directly when a.mkv does not exist.
                    captureData.CaptureSource = ImageConversionHelper.GetFirstFrameFromVideo(File.Exists(mkvCandidate) ? mkvCandidate : captureData.Name);

                    // With a microphone the result is Success only once IsMerged is set; otherwise
                    // Wait marks it as not yet complete.
                    if (captureEvent.Video.IsMic)
                    {
                        captureData.CaptureResultType = captureEvent.Video.IsMerged ? EnumCaptureResultType.Success : EnumCaptureResultType.Wait;
                    }
                    else if (captureEvent.Video.Option?.RecordingFormat == EnumRecordingFormat.MP4)
                    {
                        // MP4 출력: VideoCaptureService.OnRecordingCompleted에서 Combine 완료 후 결과 알림
                        captureData.CaptureResultType = EnumCaptureResultType.Wait;
                    }
                    else
                    {
                        // Other formats count as Success only when the output file exists and is
                        // not empty.
                        captureData.CaptureResultType = File.Exists(captureData.Name) && new FileInfo(captureData.Name).Length > 0 ? EnumCaptureResultType.Success : EnumCaptureResultType.Error;
                    }

                    onComplete?.Invoke(captureData);
                }
                catch (Exception)
                {
                    captureData.CaptureResultType = EnumCaptureResultType.Error;
                    onComplete?.Invoke(captureData);
                }
                finally
                {
                    // Runs after either onComplete call and after the early return, so the window
                    // closes and ShowDialog returns in every case.
                    captureVideo?.Close();
                }
            };

            captureVideo.ContentRendered += (s, e) =>
            {
                HotKeyService.Instance.RegisterRecordingHotkey(SettingMng.Instance.Setting.HotkeyRecordingStartEnd);
            };

            // The finally unregisters the hotkey and gives the callback null even if ShowDialog
            // throws.
            try
            {
                bool? result = captureVideo.ShowDialog();

                if (result != true && captureData.CaptureResultType == EnumCaptureResultType.None)
                {
                    captureData.CaptureResultType = EnumCaptureResultType.Canceled;
                }
            }
            finally
            {
                HotKeyService.Instance.UnregisterRecordingHotkey();
                _setVideoViewModel?.Invoke(null);
            }
        }
    }
}
