// Stand-in for the maker's framework model Fenravik.Core.Models.Response.ResponseFileUploadPresignedUrModel
// (JSON: presigned_url, where the bytes are PUT; access_url, where they are read back).
namespace Fenravik.Core.Models.Response;

public class ResponseFileUploadPresignedUrModel
{
    public string Presigned_url { get; set; }
    public string Access_url { get; set; }
}
