// Stand-in for the maker's framework model Fenravik.Core.Models.Request.RequestFileUploadFileModel
// (one file of a presigned-URL request; JSON: file_name, file_size).
namespace Fenravik.Core.Models.Request;

public class RequestFileUploadFileModel(string fileName, long fileSize)
{
    public string File_name { get; } = fileName;
    public long File_size { get; } = fileSize;
}
