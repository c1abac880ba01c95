// Stand-in for the maker's framework client metadata (the result of ClientHelper.TryGetClientMetadataAsync).
namespace Fenravik.Core.Models;

public class ClientMetadata
{
    public string ClientId { get; set; }
}
