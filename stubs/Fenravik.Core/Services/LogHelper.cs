// Stand-in for the maker's framework service Fenravik.Core.Services.LogHelper.
// There is no log server here: each event is appended as one line to a local file
// (LocalApplicationData/ezCapture/log/event.log).
using System.IO;
using Fenravik.Core.Enums;

namespace Fenravik.Core.Services;

public static class LogHelper
{
    public static async Task LoggingAsync(EventTypeEnum eventType, EventNameEnum eventName, string detail)
    {
        var folder = Path.Combine(EnvConfig.LocalDataFolder, "log");
        Directory.CreateDirectory(folder);
        await File.AppendAllTextAsync(Path.Combine(folder, "event.log"),
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{eventType}\t{eventName}\t{detail}{Environment.NewLine}");
    }
}
