namespace ezCapture.Service
{
    /// <summary>
    /// FFmpeg 프로세스 실행 결과
    /// </summary>
    public class FfmpegProcessResult
    {
        public ProcessStartResult Status { get; }
        public int? ExitCode { get; }
        public string? StandardOutput { get; }
        public string? StandardError { get; }

        /// <summary>
        /// Both conditions are required: the process must have started and exited with code 0. A
        /// null ExitCode, for example after a timeout kill, counts as failure.
        /// </summary>
        public bool IsSuccess => Status == ProcessStartResult.Success && ExitCode == 0;

        /// <summary>
        /// FFmpeg stderr에서 ERROR=5 + I/O error 패턴을 감지합니다.
        /// 비정상적으로 큰 해상도 입력 시 FFmpeg가 내부 공유 메모리 버퍼를 초과하여 발생합니다.
        /// 주의: UAC 보안 데스크톱 전환 시에도 동일한 에러가 발생하므로, 반드시 최대 크기를 먼저 검증한 후에만 호출해야 합니다.
        /// </summary>
        public bool IsSecureDesktopInterrupted
        {
            get
            {
                if (string.IsNullOrEmpty(StandardError)) return false;

                // Matching is case-insensitive. "error 5" or "error=5" must appear together with
                // "i/o error" somewhere in stderr, not necessarily on the same line.
                var stderr = StandardError.ToLowerInvariant();
                return (stderr.Contains("error 5") || stderr.Contains("error=5")) &&
                       stderr.Contains("i/o error");
            }
        }

        public FfmpegProcessResult(
            ProcessStartResult status,
            int? exitCode = null,
            string? standardOutput = null,
            string? standardError = null)
        {
            Status = status;
            ExitCode = exitCode;
            StandardOutput = standardOutput;
            StandardError = standardError;
        }
    }
}
