// Stand-in for the maker's framework model Fenravik.Core.Models.Response.ResponseFileUploadModel
// (answer of POST /v2/files/presigned-urls; JSON: presigned_urls, one entry per file asked for).
namespace Fenravik.Core.Models.Response;

public class ResponseFileUploadModel
{
    public List<ResponseFileUploadPresignedUrModel> Presigned_urls { get; set; }
}
