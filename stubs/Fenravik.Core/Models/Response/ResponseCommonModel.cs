// Stand-in for the maker's framework model Fenravik.Core.Models.Response.ResponseCommonModel<T>
// (envelope of every API answer; JSON: success, data).
namespace Fenravik.Core.Models.Response;

public class ResponseCommonModel<T>
{
    public bool Success { get; set; }
    public T Data { get; set; }
}
