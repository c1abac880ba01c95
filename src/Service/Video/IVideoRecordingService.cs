using ezCapture.DataContext;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ezCapture.Service.Video
{
    /// <summary>
    /// ffmpeg 로 화면을 녹화하는 서비스
    /// </summary>
    public interface IVideoRecordingService
    {
        VideoOption VideoOption { get; set; }

        bool IsRecording { get; }

        event EventHandler<DataReceivedEventArgs> FFmpegLogReceived;

        /// <summary>
        /// dshow 오디오 장치 이름 목록. ffmpeg 실행에 실패하면 null 입니다.
        /// </summary>
        Task<List<string>> GetAudioDevicesAsync();

        /// <summary>
        /// 녹화가 끝나거나 취소될 때 완료됩니다.
        /// </summary>
        Task<VideoRecordDataContext> StartRecordingAsync(CancellationToken cancelToken);

        void StopRecording();
    }
}
