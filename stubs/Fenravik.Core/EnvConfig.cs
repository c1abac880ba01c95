// Stand-in for the maker's framework settings class Fenravik.Core.EnvConfig.
// BaseApiUrl points at the upload API; by default that is the stand-in server (stubs/UploadServer) on this
// machine, and the environment variable EZCAPTURE_API_URL overrides it.
using System.IO;

namespace Fenravik.Core;

public static class EnvConfig
{
    public static string BaseApiUrl { get; set; } = Environment.GetEnvironmentVariable("EZCAPTURE_API_URL") ?? "http://127.0.0.1:5080";

    /// <summary>Folder of this framework's own local files (client id, event log).</summary>
    internal static string LocalDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ezCapture");
}
