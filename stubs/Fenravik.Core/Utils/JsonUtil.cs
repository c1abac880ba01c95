// Stand-in for the maker's framework helper Fenravik.Core.Utils.JsonUtil (JSON files of the program's data).
using System.IO;
using System.Text.Json;

namespace Fenravik.Core.Utils;

public static class JsonUtil
{
    private static readonly JsonSerializerOptions _writeOptions = new() { WriteIndented = true };

    public static T GetData<T>(string path) where T : new() => GetData<T>(path, null);

    /// <summary>
    /// Reads the JSON file at path; a missing or unreadable file gives a new T.
    /// </summary>
    public static T GetData<T>(string path, JsonSerializerOptions options) where T : new()
    {
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), options) ?? new T();
        }
        catch (Exception)
        {
            return new T();
        }
    }

    /// <summary>
    /// Writes data as JSON to path, creating its folder.
    /// </summary>
    public static void SaveData<T>(string path, T data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonSerializer.Serialize(data, _writeOptions));
    }
}
