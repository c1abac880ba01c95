using ezCapture.DataContext;
using ezCapture.Enums;

namespace ezCapture.Service.Capture
{
    /// <summary>
    /// One way of capturing. Execute runs on the UI thread and hands the result to onComplete.
    /// </summary>
    public interface ICaptureStrategy
    {
        EnumCaptureType CaptureType { get; }

        void Execute(TriggerSourceEnum source, Action<CaptureResultContext>? onComplete);
    }
}
