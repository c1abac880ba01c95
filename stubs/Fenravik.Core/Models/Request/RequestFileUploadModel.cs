// Stand-in for the maker's framework model Fenravik.Core.Models.Request.RequestFileUploadModel
// (body of POST /v2/files/presigned-urls; JSON: context, files).
namespace Fenravik.Core.Models.Request;

public class RequestFileUploadModel(RequestFileUploadContextModel context, List<RequestFileUploadFileModel> files)
{
    public RequestFileUploadContextModel Context { get; } = context;
    public List<RequestFileUploadFileModel> Files { get; } = files;
}
