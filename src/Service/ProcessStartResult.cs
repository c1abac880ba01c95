namespace ezCapture.Service
{
    /// <summary>
    /// FFmpeg 프로세스 시작 결과
    /// </summary>
    public enum ProcessStartResult
    {
        Success,
        FileNotFound,
        AlreadyRunning,
        StartFailed,
        ProcessFailed,
        InsufficientPermission
    }
}
