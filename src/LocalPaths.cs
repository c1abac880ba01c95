using ezCapture.Common;
using System.IO;

namespace ezCapture
{
    /// <summary>
    /// 사용자 데이터 파일 경로. 이전 설정 파일(Global.OldConfigFilePath)과 같은 폴더 (%AppData%\ezCapture)
    /// </summary>
    public static class LocalPaths
    {
        private static readonly string DataFolder = Path.GetDirectoryName(Global.Instance.OldConfigFilePath);

        public static string SettingPath { get; } = Path.Combine(DataFolder, "Setting.json");

        public static string RemindFlagsPath { get; } = Path.Combine(DataFolder, "RemindFlags.json");
    }
}
