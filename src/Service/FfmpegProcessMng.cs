using System.Diagnostics;
using System.IO;
using System.Text;

namespace ezCapture.Service
{
    /// <summary>
    /// FFmpeg 프로세스 관리자. FFmpeg 프로세스의 시작, 실행, 종료를 관리합니다.
    ///
    /// 사용 예:
    /// using var processMng = new FfmpegProcessMng("Recording-FFmpeg");
    /// var result = await processMng.RunAsync(ffmpegPath, arguments, cancelToken);
    /// </summary>
    public class FfmpegProcessMng : IDisposable
    {
        /// <summary>
        /// Guards _process and _stopping. _recentErrors has its own lock, so the stderr callback
        /// never contends with start and stop.
        /// </summary>
        private readonly object _lock = new object();
        private Process? _process;

        // 중지 요청 실행 중복 방지용
        private bool _stopping;

        private bool _disposed;

        // 프로세스 종료 이벤트 대기용 TaskCompletionSource
        private TaskCompletionSource<bool>? _processExitTcs;

        // 최근 에러 메시지 보관 (큐)
        private readonly Queue<string> _recentErrors = new Queue<string>();
        /// <summary>
        /// Caps memory during long recordings. Only the tail of stderr, which usually holds the
        /// failure reason, is kept.
        /// </summary>
        private const int MaxRecentErrorLines = 50; // 최근 50줄만 보관

        #region Public Properties

        public string ProcessName { get; }

        /// <summary>
        /// Graceful shutdown 대기 시간 (기본값: 3초)
        /// </summary>
        public TimeSpan GracefulShutdownTimeout { get; set; } = TimeSpan.FromSeconds(3);

        public bool IsRunning
        {
            get
            {
                lock (_lock)
                {
                    if (_process == null || _stopping)
                        return false;

                    try
                    {
                        return !_process.HasExited;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        #endregion Public Properties

        #region Public Events

        /// <summary>
        /// FFmpeg stderr 출력 이벤트 (에러 로그 수집용)
        /// </summary>
        public event EventHandler<DataReceivedEventArgs>? ErrorDataReceived;

        /// <summary>
        /// FFmpeg stdout 출력 이벤트 (진행 상황 파싱용)
        /// </summary>
        public event EventHandler<DataReceivedEventArgs>? OutputDataReceived;

        #endregion Public Events

        public FfmpegProcessMng(string processName)
        {
            ProcessName = processName;
        }

        /// <summary>
        /// 프로세스 실행 (동기, 대기)
        /// </summary>
        /// <param name="fileName">실행 파일 경로</param>
        /// <param name="arguments">명령줄 인수</param>
        /// <param name="timeoutMs">타임아웃 (기본값: 0, 제한 없음)</param>
        /// <returns>프로세스 실행 결과</returns>
        public FfmpegProcessResult RunSync(string fileName, string arguments, int timeoutMs = 0)
        {
            // A missing executable is reported as a status instead of letting Process.Start throw.
            if (!File.Exists(fileName))
            {
                return new FfmpegProcessResult(ProcessStartResult.FileNotFound);
            }

            lock (_lock)
            {
                // A running process started by RunAsync blocks RunSync. RunSync itself never
                // stores its process in _process, so it cannot block a later call.
                if (_process != null)
                {
                    try
                    {
                        if (!_process.HasExited)
                        {
                            return new FfmpegProcessResult(ProcessStartResult.AlreadyRunning);
                        }
                    }
                    catch
                    {
                        // 프로세스 상태 확인 실패 시 진행
                    }
                }
            }

            var processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardInput = true,  // 입력 리다이렉션 (q 명령 전송용)
                RedirectStandardOutput = true, // 출력 리다이렉션
                RedirectStandardError = true,  // 에러 출력 리다이렉션
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };

            using var process = new Process { StartInfo = processStartInfo };

            var stdoutBuilder = new StringBuilder();
            var stderrBuilder = new StringBuilder();

            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    stdoutBuilder.AppendLine(e.Data);
                }
            };

            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    stderrBuilder.AppendLine(e.Data);
                }
            };

            try
            {
                process.Start();

                // Both streams are read asynchronously. Otherwise a full stdout or stderr pipe
                // buffer could block FFmpeg and make WaitForExit hang.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // 타임아웃 처리
                if (timeoutMs > 0)
                {
                    var exited = process.WaitForExit(timeoutMs);
                    if (!exited)
                    {
                        // 타임아웃 발생 시 강제 종료
                        try { process.Kill(); } catch { }
                        // The wait with no timeout after Kill makes sure the process has exited
                        // and the output buffers are complete before they are read.
                        process.WaitForExit();

                        return new FfmpegProcessResult(
                            ProcessStartResult.ProcessFailed,
                            standardOutput: stdoutBuilder.ToString(),
                            standardError: stderrBuilder.ToString());
                    }

                    // A true WaitForExit(timeout) can return before the asynchronous readers have
                    // delivered the last lines; the wait with no timeout lets them finish.
                    process.WaitForExit();
                }
                else
                {
                    // A timeoutMs of 0 or less waits indefinitely.
                    process.WaitForExit();
                }

                var exitCode = process.ExitCode;

                return new FfmpegProcessResult(
                    exitCode == 0 ? ProcessStartResult.Success : ProcessStartResult.ProcessFailed,
                    exitCode,
                    stdoutBuilder.ToString(),
                    stderrBuilder.ToString());
            }
            catch (UnauthorizedAccessException)
            {
                return new FfmpegProcessResult(ProcessStartResult.InsufficientPermission);
            }
            catch (System.ComponentModel.Win32Exception win32Ex) when (win32Ex.NativeErrorCode == 5)
            {
                return new FfmpegProcessResult(ProcessStartResult.InsufficientPermission);
            }
            catch
            {
                return new FfmpegProcessResult(ProcessStartResult.StartFailed);
            }
        }

        /// <summary>
        /// 프로세스 실행 (비동기, 취소 가능)
        ///
        /// 사용 예:
        /// <code>
        /// var result = await processMng.RunAsync(
        ///     "ffmpeg.exe",
        ///     "-f gdigrab -i desktop -c:v h264 output.mp4",
        ///     cancelToken);
        /// if (result.IsSuccess)
        /// {
        ///     // 성공
        /// }
        /// else
        /// {
        ///     // 에러 처리
        /// }
        /// </code>
        /// </summary>
        /// <param name="fileName">실행 파일 경로</param>
        /// <param name="arguments">명령줄 인수</param>
        /// <param name="cancellationToken">취소 토큰</param>
        /// <returns>프로세스 실행 결과</returns>
        public async Task<FfmpegProcessResult> RunAsync(
            string fileName,
            string arguments,
            CancellationToken cancellationToken = default)
        {
            // 1단계: 사전 검증
            if (!File.Exists(fileName))
            {
                return new FfmpegProcessResult(ProcessStartResult.FileNotFound);
            }

            // 2단계: 프로세스 생성 및 시작
            ProcessStartInfo processStartInfo;
            TaskCompletionSource<bool> exitTcs;

            lock (_lock)
            {
                if (_process != null)
                {
                    try
                    {
                        if (!_process.HasExited)
                        {
                            return new FfmpegProcessResult(ProcessStartResult.AlreadyRunning);
                        }
                    }
                    catch
                    {
                        // 프로세스 상태 확인 실패 시 진행
                    }
                }

                // An unfinished wait belongs to a run that has not yet published its process, so
                // an overlapping call is refused too.
                if (_processExitTcs?.Task.IsCompleted == false)
                {
                    return new FfmpegProcessResult(ProcessStartResult.AlreadyRunning);
                }

                // Reset here because a previous stop may have left the flag set if its finally
                // block has not yet run.
                _stopping = false;

                _recentErrors.Clear();

                // Continuations run asynchronously, so the code after the await does not run
                // inline on the thread that raised Exited. Set under the lock with the check above.
                exitTcs = _processExitTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardInput = true,  // 입력 리다이렉션 (q 명령 전송용)
                RedirectStandardOutput = true, // 출력 리다이렉션
                RedirectStandardError = true,  // 에러 출력 리다이렉션
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };

            var process = new Process
            {
                StartInfo = processStartInfo,
                EnableRaisingEvents = true // Exited 이벤트 활성화
            };

            // Exited 이벤트: 프로세스 종료 시 중단 대기 해제
            process.Exited += (s, e) =>
            {
                try
                {
                    // This run's own wait; a later RunAsync cannot replace it before it completes.
                    exitTcs.TrySetResult(true);
                }
                catch
                {
                    // TaskCompletionSource 이미 완료된 경우 무시
                }
            };

            // ErrorDataReceived/OutputDataReceived 이벤트 연결
            process.OutputDataReceived += (s, e) =>
            {
                try
                {
                    // Handler exceptions are swallowed here because they run on the process reader
                    // thread, where an unhandled exception would end the app.
                    OutputDataReceived?.Invoke(this, e);
                }
                catch
                {
                    // 이벤트 핸들러 예외 무시 (프로세스 실행 중단 방지)
                }
            };

            process.ErrorDataReceived += (s, e) =>
            {
                // 최근 에러 메시지 락
                if (e.Data != null)
                {
                    lock (_recentErrors)
                    {
                        _recentErrors.Enqueue(e.Data);

                        // 최근 50줄 초과 시 오래된 줄 삭제
                        if (_recentErrors.Count > MaxRecentErrorLines)
                        {
                            _recentErrors.Dequeue();
                        }
                    }
                }

                // 기존 이벤트도 전달 (호환성 유지)
                try
                {
                    ErrorDataReceived?.Invoke(this, e);
                }
                catch
                {
                    // 이벤트 핸들러 예외 무시 (프로세스 실행 중단 방지)
                }
            };

            lock (_lock)
            {
                // Published only after all handlers are attached, so StopAsync cannot see a
                // process that is not fully configured.
                _process = process;
            }

            CancellationTokenRegistration? registration = null;

            try
            {
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // 취소 토큰 등록은 내부에서 프로세스 시작 후에 수행
                if (cancellationToken.CanBeCanceled)
                {
                    registration = cancellationToken.Register(() =>
                    {
                        // 취소 요청 시 프로세스 중단 (Graceful shutdown)
                        // 반환형을 무시하도록 캐스팅 경고 해제
                        _ = StopAsync();
                    });
                }

                // Exited 이벤트 또는 예외 발생까지 대기
                await _processExitTcs.Task;

                // Exited can fire before the asynchronous readers have delivered the last lines;
                // this wait returns once both redirected streams are complete.
                await process.WaitForExitAsync();

                int? exitCode = null;
                try
                {
                    exitCode = process.ExitCode;
                }
                catch
                {
                }

                // A missing exit code, for example after Dispose, is treated as a failure.
                var status = exitCode is 0 ? ProcessStartResult.Success : ProcessStartResult.ProcessFailed;

                string? capturedStderr;
                lock (_recentErrors)
                {
                    // The stderr lines are joined, which is the form IsSecureDesktopInterrupted
                    // searches.
                    capturedStderr = _recentErrors.Count > 0 ? string.Join(Environment.NewLine, _recentErrors) : null;
                }
                return new FfmpegProcessResult(status, exitCode, standardError: capturedStderr);
            }
            catch (UnauthorizedAccessException)
            {
                return new FfmpegProcessResult(ProcessStartResult.InsufficientPermission);
            }
            catch (System.ComponentModel.Win32Exception win32Ex) when (win32Ex.NativeErrorCode == 5)
            {
                return new FfmpegProcessResult(ProcessStartResult.InsufficientPermission);
            }
            catch
            {
                return new FfmpegProcessResult(ProcessStartResult.StartFailed);
            }
            finally
            {
                // Disposing the registration first stops a late cancellation from calling
                // StopAsync on a process being torn down.
                registration?.Dispose();
                // A process that never started raises no Exited, so the wait is released here.
                exitTcs.TrySetResult(false);

                lock (_lock)
                {
                    // A newer run may already have published its own process.
                    if (_process == process) _process = null;
                }

                process.Dispose();
            }
        }

        /// <summary>
        /// 프로세스 중지 (비동기)
        /// </summary>
        public async Task StopAsync()
        {
            Process? processCopy;

            lock (_lock)
            {
                // Only one stop runs at a time, and a stop with no running process is a no-op.
                if (_stopping || _process == null)
                    return;

                _stopping = true;
                // The process is copied under the lock, so RunAsync can clear _process while this
                // method keeps using its own reference.
                processCopy = _process;
            }

            try
            {
                // 1단계: stdin으로 "q" 명령 전송 (FFmpeg 정상 종료 시도)
                try
                {
                    if (!processCopy.HasExited)
                    {
                        // FFmpeg treats "q" on stdin as a request to finish. It then finalises the
                        // output file, which a kill would leave truncated or unplayable.
                        processCopy.StandardInput.WriteLine("q");
                    }
                }
                catch
                {
                    // StandardInput 전송 실패 무시
                }

                // 2단계: Graceful shutdown 대기
                var exited = await Task.Run(() =>
                {
                    try
                    {
                        // The blocking wait runs on a pool thread so the caller's thread, possibly
                        // the UI thread, stays free. An exception means the process is already
                        // gone, so it counts as exited.
                        return processCopy.WaitForExit((int)GracefulShutdownTimeout.TotalMilliseconds);
                    }
                    catch
                    {
                        return true;
                    }
                });

                // 3단계: 시간이 지나도 종료되지 않았으면 강제 종료
                if (!exited)
                {
                    try
                    {
                        if (!processCopy.HasExited)
                        {
                            processCopy.Kill();
                        }
                        // This is a short, bounded wait after Kill. Failures are ignored because
                        // the exit is observed through the Exited event anyway.
                        processCopy.WaitForExit(500);
                    }
                    catch
                    {
                        // Kill 실패 무시
                    }
                }
            }
            finally
            {
                lock (_lock)
                {
                    // The flag is cleared even on failure, so a later run can be stopped.
                    _stopping = false;
                }
            }
        }

        /// <summary>
        /// 프로세스 중지 (동기)
        /// </summary>
        public void Stop()
        {
            Process? processCopy;

            lock (_lock)
            {
                if (_stopping || _process == null)
                    return;

                _stopping = true;
                processCopy = _process;
            }

            try
            {
                // 1단계: stdin으로 "q" 명령 전송 (FFmpeg 정상 종료 시도)
                try
                {
                    if (!processCopy.HasExited)
                    {
                        processCopy.StandardInput.WriteLine("q");
                    }
                }
                catch
                {
                    // StandardInput 전송 실패 무시
                }

                // 2단계: Graceful shutdown 대기
                bool exited = false;
                try
                {
                    exited = processCopy.WaitForExit((int)GracefulShutdownTimeout.TotalMilliseconds);
                }
                catch
                {
                    exited = true;
                }

                // 3단계: 시간이 지나도 종료되지 않았으면 강제 종료
                if (!exited)
                {
                    try
                    {
                        if (!processCopy.HasExited)
                        {
                            processCopy.Kill();
                        }
                        processCopy.WaitForExit(500);
                    }
                    catch
                    {
                        // Kill 실패 무시
                    }
                }
            }
            finally
            {
                lock (_lock)
                {
                    _stopping = false;
                }
            }
        }

        /// <summary>
        /// 리소스 정리
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls do nothing.
            if (_disposed)
                return;

            _disposed = true;

            Process? processCopy;

            lock (_lock)
            {
                processCopy = _process;
                // Taking the process out under the lock prevents a concurrent Stop from using it
                // after it is disposed here.
                _process = null;
            }

            if (processCopy != null)
            {
                try
                {
                    if (!processCopy.HasExited)
                    {
                        // 1단계: Graceful shutdown (stdin "q")
                        try
                        {
                            processCopy.StandardInput.WriteLine("q");
                        }
                        catch
                        {
                            // StandardInput 전송 실패 무시
                        }

                        // 2단계: Graceful shutdown 대기
                        if (!processCopy.WaitForExit((int)GracefulShutdownTimeout.TotalMilliseconds))
                        {
                            // 시간이 지나도 종료되지 않았으면 강제 종료
                            try
                            {
                                processCopy.Kill();
                            }
                            catch
                            {
                                // Kill 실패 무시
                            }
                        }
                    }
                }
                catch
                {
                    // 프로세스 상태 확인 실패 무시
                }
                finally
                {
                    processCopy.Dispose();
                }
            }

            // TaskCompletionSource 완료 (대기 중인 태스크 해제)
            _processExitTcs?.TrySetResult(false);
        }
    }
}
