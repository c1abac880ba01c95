// Stand-in for the maker's framework model Fenravik.Core.Models.Request.RequestFileUploadContextModel
// (who asks for the upload; JSON: sender).
using Fenravik.Core.Enums;

namespace Fenravik.Core.Models.Request;

public class RequestFileUploadContextModel(UploadFileSender sender)
{
    public UploadFileSender Sender { get; } = sender;
}
