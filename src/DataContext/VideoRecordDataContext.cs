using ezCapture.Service;
using System.Threading;

namespace ezCapture.DataContext
{
    /// <summary>
    /// 녹화 한 번의 결과. 변환(remux/merge) 결과는 녹화가 끝난 뒤 UI 스레드에서 채워집니다.
    /// </summary>
    public class VideoRecordDataContext
    {
        /// <summary>
        /// 녹화 시작 시점의 옵션 복사본
        /// </summary>
        public VideoOption Option { get; set; }
        public string OutputFullPath { get; set; }
        public bool IsAudio { get; set; }
        public bool IsMic { get; set; }
        public string FfmpegArgVideo { get; set; }
        public string FfmpegArgMic { get; set; }

        public bool IsRecorded { get; set; }
        /// <summary>
        /// 프로세스 실패 원인. 값이 없으면 원인 불명의 미완료입니다.
        /// </summary>
        public ProcessStartResult? StartResult { get; set; }
        public bool MicFailed { get; set; }
        public bool MergeFailed { get; set; }
        public bool RemuxFailed { get; set; }
        public bool IsRemuxed { get; set; }
        public bool IsMerged { get; set; }
        public CaptureResultContext? CaptureResult { get; set; }

        /// <summary>
        /// 디스크 감시 작업이 Volatile.Write(ref _diskSpaceLow, true) 로 쓰므로 필드입니다.
        /// </summary>
        public bool _diskSpaceLow;
        public bool DiskSpaceLow => Volatile.Read(ref _diskSpaceLow);
    }
}
