using ezCapture.Common;
using System.IO;

namespace ezCapture.Service.Video;

/// <summary>
/// FFmpeg 실행파일 경로를 단일 지점에서 관리한다.
/// 이식성 확보를 위해 모든 참조 경로를 이곳의 경로로 통일한다.
/// 향후 설치 방식/업데이트 정책 변경 시 이 한 곳만 수정하면 된다.
/// </summary>
public static class FfmpegConfig
{
    /// <summary>FFmpeg 실행파일의 전체 경로 (LocalPath 기준).</summary>
    public static string FullPath => Path.Combine(Global.Instance.LocalPath, "dll", "x64", "ffmpeg.exe");

    /// <summary>FFmpeg 실행파일 존재 여부.</summary>
    public static bool Exists => File.Exists(FullPath);
}
