/*
 * Records a screen region with ffmpeg's gdigrab input, optionally adding a DirectShow system-audio
 * input to the same process and recording a microphone in a second ffmpeg process.
 * StartRecordingAsync builds the arguments, starts the processes, watches free disk space, and
 * waits until the video process ends, the token is cancelled, the monitor stops, or the mic
 * process ends; StopRecording ends the processes from another caller. MP4 is first captured to an
 * intermediate .mkv, then remuxed or merged with the mic WAV in background tasks that set flags on
 * the returned VideoRecordDataContext through the UI dispatcher. When that conversion fails, the
 * .mkv is kept and becomes the output path.
 */
using ezCapture.DataContext;
using ezCapture.Common;
using ezCapture.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ezCapture.Service.Video
{

    public class VideoRecordingService : IVideoRecordingService
    {
        /// <summary>
        /// Replaced on each StartRecordingAsync call; IsRecording and StopRecording read it, so
        /// they refer to the most recent recording.
        /// </summary>
        private FfmpegProcessMng _videoProcess;
        /// <summary>
        /// Assigned only when a mic recording is set up; StopRecording stops it alongside the video
        /// process.
        /// </summary>
        private FfmpegProcessMng _micProcess;
        /// <summary>
        /// Must be set before StartRecordingAsync, which reads it without a null check.
        /// </summary>
        public VideoOption VideoOption { get; set; }

        /// <summary>
        /// False before any recording has been started, because the field is still null.
        /// </summary>
        public bool IsRecording => _videoProcess?.IsRunning ?? false;

        /// <summary>
        /// Raised with the output lines of the Video, Mic and Merge processes; the device-listing
        /// and Remux processes are not subscribed.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> FFmpegLogReceived;

        public VideoRecordingService()
        {
        }

        /// <summary>
        /// Returns null when ffmpeg cannot be found or started, and an empty list when no line
        /// matches. Any other status, including a non-success exit, still goes on to parsing. Both
        /// output streams are concatenated, so the device listing is found whichever stream it is
        /// written to.
        /// </summary>
        public async Task<List<string>> GetAudioDevicesAsync()
        {
            var devices = new List<string>();
            var pm = new FfmpegProcessMng("FindAudioDevice");
            var fileName = FfmpegConfig.FullPath;
            var arg = $"-hide_banner -f dshow -list_devices true -i dummy";
            // Matches a bracketed log prefix containing '@', then spaces, then a quoted name
            // captured in group 1; for a line such as [dshow @ 0a1b] "Line In" (audio), group 1 is
            // Line In.
            var regex = new System.Text.RegularExpressions.Regex(@"\[[^\]]+@[^\]]+\] +""([^""]+)""", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

            var listResult = await Task.Run(() =>
             {
                 // RunSync blocks, so it runs on the thread pool to keep the caller's thread free.
                 return pm.RunSync(fileName, arg, 10000);
             });
            if (listResult.Status == ProcessStartResult.FileNotFound || listResult.Status == ProcessStartResult.StartFailed)
            {
                return null;
            }
            using (var reader = new StringReader(listResult.StandardOutput + listResult.StandardError))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrEmpty(line)) continue;
                    // Section headers are skipped so they cannot be taken for device names.
                    if (line.Contains("] DirectShow audio devices")) continue;
                    if (line.Contains("] DirectShow video devices")) continue;

                    var match = regex.Match(line);
                    // Only lines ending in a quote followed by (audio) are kept, which excludes
                    // video devices and lines that do not end with that tag.
                    if (match.Success && line.EndsWith("\" (audio)"))
                    {
                        var deviceName = match.Groups[1].Value;
                        devices.Add(deviceName);
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// Does not return until capture stops. An MP4 remux or merge may still be running in the
        /// background when it returns, and that work later sets IsRemuxed, IsMerged or a failure
        /// flag on the same result object.
        /// </summary>
        public async Task<VideoRecordDataContext> StartRecordingAsync(CancellationToken cancelToken)
        {

            var result = new VideoRecordDataContext();
            // The result keeps its own copy of the options as they were when recording started.
            result.Option = VideoOption.DeepCopy();
            // The name comes from local time in the format Video_yyyy_MMdd_HHmmss, and the
            // extension is the enum name of the format, e.g. .MP4.
            result.OutputFullPath = $@"{SettingMng.Instance.Setting.DownloadPath}\Video_{DateTime.Now.ToString("yyyy_MMdd_HHmmss")}.{VideoOption.RecordingFormat.ToString()}";
            // Audio is only possible for MP4 and also needs a device name, so a GIF recording
            // never gets audio or mic input.
            result.IsAudio = VideoOption.IsAudio && VideoOption.RecordingFormat == EnumRecordingFormat.MP4 && !string.IsNullOrEmpty(VideoOption.AudioDeviceName);
            result.IsMic = VideoOption.IsMic && VideoOption.RecordingFormat == EnumRecordingFormat.MP4 && !string.IsNullOrEmpty(VideoOption.MicDeviceName);

            _videoProcess = new FfmpegProcessMng("Video");
            _videoProcess.ErrorDataReceived += OnFFmpegLog;
            _videoProcess.OutputDataReceived += OnFFmpegLog;

            var ffmpegFullPath = FfmpegConfig.FullPath;
            // GIF always uses the FPS_15 value cast to int; MP4 uses the numeric value of the
            // selected frame option.
            var fps = (int)(VideoOption.RecordingFormat == EnumRecordingFormat.GIF ? EnumMp4OutputFrame.FPS_15 : VideoOption.OutputFrameMp4);

            // MP4 capture goes to a .mkv beside the target; the mic goes to a WAV named after the
            // target with _mic appended, in the same folder.
            var mkvPath = Path.ChangeExtension(result.OutputFullPath, ".mkv");
            var micPath = Path.Combine(Path.GetDirectoryName(result.OutputFullPath), Path.GetFileNameWithoutExtension(result.OutputFullPath) + "_mic.wav");
            int x = 0, y = 0, w = 0, h = 0;
            int padLeft = 0, padTop = 0, padRight = 0, padBottom = 0;
            bool isPad = false;

            x = VideoOption.Left;
            y = VideoOption.Top;
            w = VideoOption.Width;
            h = VideoOption.Height;

            // The capture area is clipped to the monitor area, and the clipped amounts are
            // remembered for padding. Example: Left -50, MonitorAreaLeft 0, Width 800 gives
            // padLeft 50, w 750, x 0.
            if (x < VideoOption.MonitorAreaLeft)
            {
                isPad = true;
                padLeft = Math.Abs(x - VideoOption.MonitorAreaLeft);
                w -= padLeft;
                x = VideoOption.MonitorAreaLeft;
            }

            if (y < VideoOption.MonitorAreaTop)
            {
                isPad = true;
                padTop = Math.Abs(y - VideoOption.MonitorAreaTop);
                h -= padTop;
                y = VideoOption.MonitorAreaTop;
            }

            // Uses x and w as already adjusted by the left clip, so the right overflow is measured
            // from the clipped edge.
            if (x + w > VideoOption.MonitorAreaRight)
            {
                isPad = true;
                padRight = Math.Abs((x + w) - VideoOption.MonitorAreaRight);
                w -= padRight;
            }

            if (y + h > VideoOption.MonitorAreaBottom)
            {
                isPad = true;
                padBottom = Math.Abs((y + h) - VideoOption.MonitorAreaBottom);
                h -= padBottom;
            }

            // Inputs come before outputs: with system audio, the dshow audio becomes input 0 and
            // the desktop input 1.
            result.FfmpegArgVideo += $"-hide_banner ";

            if (result.IsAudio)
            {
                var audioDevice = VideoOption.AudioDeviceName;
                if (!string.IsNullOrEmpty(audioDevice))
                {
                    result.FfmpegArgVideo += $"-f dshow -i audio=\"{audioDevice.Replace("\"", "")}\" ";
                }
            }

            result.FfmpegArgVideo += $"-f gdigrab ";
            result.FfmpegArgVideo += $"-framerate {fps} ";
            result.FfmpegArgVideo += $"-video_size {w}x{h} ";
            result.FfmpegArgVideo += $"-offset_x {x} -offset_y {y} ";
            // The cursor is drawn unless ShowMouse is false.
            result.FfmpegArgVideo += $"-draw_mouse {(VideoOption.ShowMouse != false ? 1 : 0)} ";
            result.FfmpegArgVideo += $"-i desktop ";
            if (VideoOption.RecordingFormat == EnumRecordingFormat.MP4)
            {
                if (isPad)
                {
                    // Only the left and top offsets are needed: pad restores the full Width x
                    // Height with black, placing the clipped capture at padLeft, padTop, e.g. a
                    // 750-wide capture at x 50 inside 800.
                    result.FfmpegArgVideo += $"-vf \"pad={VideoOption.Width}:{VideoOption.Height}:{padLeft}:{padTop}:black\" ";
                }
                // MP4 mode writes MPEG-4 video into a Matroska container, scaled to Width x Height
                // at the chosen quality; the sample rate and channel options apply to the
                // system-audio stream when present.
                result.FfmpegArgVideo += $"-c:v mpeg4 -f matroska ";
                result.FfmpegArgVideo += $"-r {fps} ";
                result.FfmpegArgVideo += $"-s {VideoOption.Width}x{VideoOption.Height} ";
                result.FfmpegArgVideo += $"-q:v {(int)VideoOption.QualityMp4} ";
                result.FfmpegArgVideo += $"-ar 44100 -ac 2 ";
            }
            else if (VideoOption.RecordingFormat == EnumRecordingFormat.GIF)
            {
                string padFilter = "";
                if (isPad)
                {
                    padFilter = $"pad={VideoOption.Width}:{VideoOption.Height}:{padLeft}:{padTop}:black,";
                }
                // The clipped capture is padded back to Width x Height first, so the scale to
                // Width keeps the height at Height.
                result.FfmpegArgVideo += $"-vf \"{padFilter}fps={fps},scale={VideoOption.Width}:-1:flags=lanczos\" ";
            }

            // -y lets ffmpeg overwrite an existing file at the output path.
            result.FfmpegArgVideo += $"-y ";
            if (VideoOption.RecordingFormat == EnumRecordingFormat.MP4)
            {
                result.FfmpegArgVideo += $"\"{mkvPath}\"";
            }
            else
            {
                result.FfmpegArgVideo += $"\"{result.OutputFullPath}\"";
            }

            if (result.IsMic)
            {
                var micDevice = VideoOption.MicDeviceName;
                if (!string.IsNullOrEmpty(micDevice))
                {
                    // The mic is recorded as 16-bit PCM stereo at 44100 Hz. Double quotes are
                    // removed from the device name so it cannot end the quoted argument early.
                    result.FfmpegArgMic = $"-hide_banner -f dshow -i audio=\"{micDevice.Replace("\"", "")}\" -c:a pcm_s16le -ar 44100 -ac 2 -y \"{micPath}\"";
                    _micProcess = new FfmpegProcessMng("Mic");
                    _micProcess.ErrorDataReceived += OnFFmpegLog;
                    _micProcess.OutputDataReceived += OnFFmpegLog;
                }
            }

            // Both processes start without being awaited; the short delay below gives them time to
            // fail at startup.
            var processTask = _videoProcess.RunAsync(ffmpegFullPath, result.FfmpegArgVideo, cancelToken);
            Task<FfmpegProcessResult> micStartTask = null;
            if (result.IsMic)
            {
                micStartTask = _micProcess.RunAsync(ffmpegFullPath, result.FfmpegArgMic, cancelToken);
            }

            await Task.Delay(100);

            // The video process has already stopped, so awaiting its task only collects the
            // failure status to report.
            if (!_videoProcess.IsRunning)
            {
                result.IsRecorded = false;
                var initFail = await processTask;
                result.StartResult = initFail.Status;
                return result;
            }

            // A mic that fails to start does not stop the recording; it continues without the mic,
            // and the caller can see this through MicFailed.
            if (result.IsMic && _micProcess != null && !_micProcess.IsRunning)
            {
                result.IsMic = false;
                result.MicFailed = true;
                micStartTask = null;
            }

            // The monitor watches the file ffmpeg is writing. It stops the video process when free
            // space minus the file's current size drops under 500 MiB (524,288,000 bytes), and
            // sets the flag with Volatile.Write so the write made on a pool thread is visible to
            // other threads.
            string monitorPath = VideoOption.RecordingFormat == EnumRecordingFormat.MP4 ? mkvPath : result.OutputFullPath;
            var monitorTask = Task.Run(async () =>
            {
                try
                {
                    var drive = new DriveInfo(Path.GetPathRoot(monitorPath));
                    while (_videoProcess.IsRunning)
                    {
                        long fileSize = File.Exists(monitorPath) ? new FileInfo(monitorPath).Length : 0;
                        if (drive.AvailableFreeSpace - fileSize < 500L * 1024L * 1024L)
                        {
                            Volatile.Write(ref result._diskSpaceLow, true);
                            _videoProcess.Stop();
                            return;
                        }
                        // Polls every 3 seconds; cancelling the token throws
                        // OperationCanceledException here, which ends the loop quietly.
                        await Task.Delay(3000, cancelToken);
                    }
                }
                catch (OperationCanceledException) { }
                // Free space that cannot be read, e.g. on a network share or a drive that is not
                // ready, leaves the recording running unwatched until the video process ends.
                catch (Exception) { await processTask; }
            }, cancelToken);

            // The infinite delay completes only when the token is cancelled, so the wait ends on
            // cancel, on the video process ending, on the monitor returning, or on the mic process
            // ending.
            var waitTasks = new List<Task> { processTask, monitorTask, Task.Delay(Timeout.Infinite, cancelToken) };
            if (micStartTask != null) waitTasks.Add(micStartTask);
            await Task.WhenAny(waitTasks);

            // Whatever caused the wait to end, both processes are stopped here so the video and
            // mic files are finished before they are checked.
            if (_videoProcess != null && _videoProcess.IsRunning) _videoProcess.Stop();
            if (_micProcess != null && _micProcess.IsRunning) _micProcess.Stop();

            if (result.IsMic)
            {
                // If the video process failed, both intermediate files are deleted and nothing is
                // converted.
                var ffmpegResult = await processTask;

                if (!ffmpegResult.IsSuccess)
                {
                    result.IsRecorded = false;
                    result.StartResult = ffmpegResult.Status;
                    DeleteFileIfExists(mkvPath);
                    DeleteFileIfExists(micPath);
                    return result;
                }

                // A file counts only if it exists and is non-empty.
                var mkvExists = File.Exists(mkvPath) && new FileInfo(mkvPath).Length > 0;
                var micFileValid = File.Exists(micPath) && new FileInfo(micPath).Length > 0;
                if (!mkvExists)
                {
                    result.IsRecorded = false;
                    result.StartResult = ProcessStartResult.StartFailed;
                    DeleteFileIfExists(mkvPath);
                    DeleteFileIfExists(micPath);
                    return result;
                }

                // If the mic process ended with a failure, the .mkv is remuxed on its own; it
                // still holds the system audio if that was captured.
                if (micStartTask != null)
                {
                    var micInitResult = await micStartTask;
                    if (!micInitResult.IsSuccess)
                    {
                        result.IsMic = false;
                        result.MicFailed = true;
                        result.IsRecorded = true;  // 녹화 자체는 성공 (화면만 녹화됨)
                        DeleteFileIfExists(micPath);
                        // Runs without being awaited. The result is returned at once with
                        // IsRecorded true, and IsRemuxed or RemuxFailed is set later on the UI
                        // thread.
                        _ = Task.Run(async () =>
                        {
                            await HandleRemuxAsync(result, mkvPath, ffmpegFullPath,
                                onSuccess: () => Application.Current.Dispatcher.Invoke(() =>
                                {
                                    result.IsRemuxed = true;
                                    if (result.CaptureResult != null)
                                        result.CaptureResult.CaptureResultType = Enums.EnumCaptureResultType.Success;
                                }),
                                onFailure: () => Application.Current.Dispatcher.Invoke(() =>
                                    HandleConversionFailure(mkvPath, null, result)),
                                onError: () => Application.Current.Dispatcher.Invoke(() =>
                                    HandleConversionFailure(mkvPath, null, result)));
                        });
                        return result;
                    }
                }

                // A missing or empty WAV gets the same fallback as a failed mic process: remux the
                // .mkv alone.
                if (!micFileValid)
                {
                    result.IsMic = false;
                    result.MicFailed = true;
                    result.IsRecorded = true;  // 녹화 자체는 성공 (화면 + 시스템 음원만 녹화됨)
                    DeleteFileIfExists(micPath);
                    _ = Task.Run(async () =>
                    {
                        await HandleRemuxAsync(result, mkvPath, ffmpegFullPath,
                            onSuccess: () => Application.Current.Dispatcher.Invoke(() =>
                            {
                                result.IsRemuxed = true;
                                if (result.CaptureResult != null)
                                    result.CaptureResult.CaptureResultType = Enums.EnumCaptureResultType.Success;
                            }),
                            onFailure: () => Application.Current.Dispatcher.Invoke(() =>
                                HandleConversionFailure(mkvPath, null, result)),
                            onError: () => Application.Current.Dispatcher.Invoke(() =>
                                HandleConversionFailure(mkvPath, null, result)));
                    });
                    return result;
                }

                // The mic is delayed by however much it is shorter than the video, never by a
                // negative amount. Example: video 10.4 s and mic 10.1 s give a delay of 0.3,
                // written with one decimal as -itsoffset 0.3.
                var videoDuration = UtilMng.Instance.GetMediaDuration(mkvPath);
                var micDuration = UtilMng.Instance.GetMediaDuration(micPath);
                var delay = Math.Max(0.0, videoDuration - micDuration);

                string filterPart;
                if (result.IsAudio)
                {
                    // Mixes the system audio [0:a] and the mic [1:a]. duration=first makes the mix
                    // as long as the .mkv's audio, and normalize=0 keeps the inputs from being
                    // scaled down by the number of inputs.
                    filterPart = "\"[0:a][1:a]amix=inputs=2:duration=first:normalize=0[aout]\" ";
                }
                else
                {
                    // [aout]이 다채널(5.1ch 등)이면 MPEG-4 AAC에서 -b:a 무시 또는 인코딩 실패 가능 → stereo로 강제 변환
                    filterPart = "\"[1:a]aformat=sample_rates=44100:channel_layouts=stereo[aout]\" ";
                }

                // The merge re-encodes the video and encodes the audio as AAC 128k into the final
                // path. +genpts generates missing timestamps, and cfr keeps a constant frame rate.
                var argMerge = $"-hide_banner -y -fflags +genpts " +
                    $"-i \"{mkvPath}\" " +
                    $"-itsoffset {delay:F1} -i \"{micPath}\" " +
                    $"-filter_complex {filterPart} " +
                    $"-map 0:v:0 -map \"[aout]\" -c:v mpeg4 -q:v 7 -pix_fmt yuv420p -c:a aac -b:a 128k -async 1 -vsync cfr " +
                    $"\"{result.OutputFullPath}\"";

                var taskMerge = new FfmpegProcessMng("Merge");
                taskMerge.ErrorDataReceived += OnFFmpegLog;
                taskMerge.OutputDataReceived += OnFFmpegLog;
                // Uses CancellationToken.None so that a recording ended by cancelling the token
                // does not also cancel the merge.
                var taskMergeResult = taskMerge.RunAsync(ffmpegFullPath, argMerge, CancellationToken.None);
                // Not awaited. IsMic is still true, so the MP4 branch below is skipped and the
                // method returns with IsRecorded true while the merge runs on.
                _ = Task.Run(async () => await HandleMergeAsync(taskMergeResult, result, mkvPath, micPath, ffmpegFullPath));
            }

            // MP4 without a mic only needs its container changed from .mkv to the target file.
            if (!result.IsMic && VideoOption.RecordingFormat == EnumRecordingFormat.MP4)
            {
                var ffmpegResult = await processTask;

                bool ffmpegOk = ffmpegResult.IsSuccess;
                bool hasMkv = File.Exists(mkvPath) && new FileInfo(mkvPath).Length > 0;

                if (!ffmpegOk || !hasMkv)
                {
                    DeleteFileIfExists(mkvPath);
                    result.StartResult = ffmpegResult.Status;
                    result.IsRecorded = false;
                    return result;
                }

                var taskRemux = new FfmpegProcessMng("Remux");
                // -c copy copies the streams without re-encoding.
                var argRemux = $"-hide_banner -y -i \"{mkvPath}\" -c copy \"{result.OutputFullPath}\"";
                var taskRemuxResult = taskRemux.RunAsync(ffmpegFullPath, argRemux, CancellationToken.None);
                // Runs in the background and does the same as HandleRemuxAsync, with the result
                // flags set through the dispatcher.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var r = await taskRemuxResult;

                        if (r.IsSuccess && File.Exists(result.OutputFullPath))
                        {
                            DeleteFileIfExists(mkvPath);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                result.IsRemuxed = true;
                                if (result.CaptureResult != null)
                                    result.CaptureResult.CaptureResultType = Enums.EnumCaptureResultType.Success;
                            });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                                HandleConversionFailure(mkvPath, null, result));
                        }
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                            HandleConversionFailure(mkvPath, null, result));
                    }
                });
            }
            else if (!result.IsMic && VideoOption.RecordingFormat == EnumRecordingFormat.GIF)
            {
                var ffmpegResult = await processTask;

                bool ffmpegOk = ffmpegResult.IsSuccess;
                bool destExists = File.Exists(result.OutputFullPath) && new FileInfo(result.OutputFullPath).Length > 0;

                if (!ffmpegOk || !destExists)
                {
                    try { if (File.Exists(result.OutputFullPath)) File.Delete(result.OutputFullPath); } catch { }
                    result.StartResult = ffmpegResult.Status;
                    result.IsRecorded = false;
                    return result;
                }
            }

            // For MP4 this can be reached while a remux or merge is still running, so the file at
            // OutputFullPath may not exist yet.
            result.IsRecorded = true;
            return result;
        }

        /// <summary>
        /// Stopping the processes lets the waiting StartRecordingAsync call resume and finish the
        /// recording.
        /// </summary>
        public void StopRecording()
        {
            _videoProcess?.Stop();
            _micProcess?.Stop();
        }

        /// <summary>
        /// Relays each line under the original sender, so subscribers can tell which process it
        /// came from by its sender.
        /// </summary>
        private void OnFFmpegLog(object sender, DataReceivedEventArgs e)
        {
            FFmpegLogReceived?.Invoke(sender, e);
        }

        // 있을경우 지우기
        private void DeleteFileIfExists(string path)
        {
            // Exceptions are swallowed so that cleanup can never turn a result into an exception.
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// Stream-copies the .mkv into OutputFullPath and deletes the .mkv only after success.
        /// onFailure runs for a failed run or a missing output, and onError for an exception; the
        /// callers pass the same handling for both.
        /// </summary>
        private async Task HandleRemuxAsync(
            VideoRecordDataContext result, string mkvPath, string ffmpegFullPath,
            Action onSuccess, Action onFailure, Action onError)
        {
            try
            {
                var remux = new FfmpegProcessMng("Remux");
                var arg = $"-hide_banner -y -i \"{mkvPath}\" -c copy \"{result.OutputFullPath}\"";
                var r = await remux.RunAsync(ffmpegFullPath, arg, CancellationToken.None);

                if (r.IsSuccess && File.Exists(result.OutputFullPath))
                {
                    DeleteFileIfExists(mkvPath);
                    onSuccess();
                }
                else { onFailure(); }
            }
            catch (Exception)
            {
                onError();
            }
        }

        /// <summary>
        /// Waits one second before awaiting the merge. On success it deletes both intermediate
        /// files and sets IsMerged on the UI thread; otherwise it falls back through
        /// HandleConversionFailure.
        /// </summary>
        private async Task HandleMergeAsync(
            Task<FfmpegProcessResult> taskMerge,
            VideoRecordDataContext result, string mkvPath, string micPath, string ffmpegFullPath)
        {
            await Task.Delay(1000);
            try
            {
                var mergeResult = await taskMerge;

                if (mergeResult.IsSuccess && File.Exists(result.OutputFullPath))
                {
                    DeleteFileIfExists(mkvPath);
                    DeleteFileIfExists(micPath);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        result.IsMerged = true;
                        if (result.CaptureResult != null)
                            result.CaptureResult.CaptureResultType = Enums.EnumCaptureResultType.Success;
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                        HandleConversionFailure(mkvPath, micPath, result, isMergeFailure: true));
                }
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    HandleConversionFailure(mkvPath, micPath, result, isMergeFailure: true));
            }
        }

        /// <summary>
        /// Deletes any partial output and points the result at the .mkv, which is kept as the
        /// recording. It still reports Success to the capture result so the .mkv is offered as the
        /// saved file. Callers run it on the UI thread through the dispatcher.
        /// </summary>
        private void HandleConversionFailure(string mkvPath, string micPath, VideoRecordDataContext result, bool isMergeFailure = false)
        {
            DeleteFileIfExists(result.OutputFullPath);
            result.OutputFullPath = mkvPath;
            if (micPath != null) DeleteFileIfExists(micPath);

            if (isMergeFailure)
                result.MergeFailed = true;
            else
                result.RemuxFailed = true;

            if (result.CaptureResult != null)
            {
                result.CaptureResult.Name = mkvPath;
                result.CaptureResult.SavedFilePath = mkvPath;
                result.CaptureResult.CaptureResultType = Enums.EnumCaptureResultType.Success;
            }
        }

    }
}
