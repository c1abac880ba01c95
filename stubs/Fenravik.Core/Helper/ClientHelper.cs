// Stand-in for the maker's framework helper Fenravik.Core.Helper.ClientHelper.
// The client id is made once and kept in LocalApplicationData/ezCapture/client.json.
using System.IO;
using Fenravik.Core.Models;
using Fenravik.Core.Utils;

namespace Fenravik.Core.Helper;

public static class ClientHelper
{
    private static string MetadataPath => Path.Combine(EnvConfig.LocalDataFolder, "client.json");

    public static Task<ClientMetadata> TryGetClientMetadataAsync()
    {
        return Task.Run(() =>
        {
            var metadata = JsonUtil.GetData<ClientMetadata>(MetadataPath);
            if (string.IsNullOrEmpty(metadata.ClientId))
            {
                metadata.ClientId = Guid.NewGuid().ToString("N");
                JsonUtil.SaveData(MetadataPath, metadata);
            }
            return metadata;
        });
    }
}
