/*
 * Appends timestamped messages, optionally followed by the current stack trace, to Log.txt under
 * the roaming AppData ezCapture folder, but only in test mode.
 */
using ezCapture.Common;
using System;
using System.Diagnostics;
using System.IO;

namespace ezCapture.Service;

internal class LogService
{
    private static Lazy<LogService> instance = new Lazy<LogService>(() => { return new LogService(); });
    public static LogService Instance => instance.Value;

    private string module = "ezCapture";

    public void WriteLog(string message, bool isStack = false)
    {
        // Outside test mode this returns at once, so no file is created or touched.
        if (!Global.Instance.IsTestMode)
        {
            return;
        }
       
        try
        {
            string datetime = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffff}";
            string log = $"{datetime} [{module}] - {message}";
            if (isStack)
            {
                // Captures the calling thread's stack, which includes WriteLog itself.
                StackTrace stackTrace = new StackTrace();
                log += $"\n{stackTrace.ToString()}";
            }
            // DoNotVerify returns the folder path without checking that it exists; the next line
            // creates it if needed.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ezCapture", "Log.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Creates the file on first write. Any I/O error is swallowed below, so logging can
            // never throw to the caller.
            File.AppendAllText(path, log + Environment.NewLine);
        }
        catch (Exception)
        { }
    }
}
