// Stand-in for the maker's framework enum Fenravik.Core.Enums.UploadFileSender (who asks the upload API for a URL).
namespace Fenravik.Core.Enums;

public enum UploadFileSender
{
    AppLogApi
}
