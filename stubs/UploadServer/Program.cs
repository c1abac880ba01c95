// Stand-in for the maker's upload API server and its file storage (Fenravik.Core's ApiManager and
// ezCapture's FileUploadHelper talk to it through EnvConfig.BaseApiUrl).
//   POST /v2/files/presigned-urls  {"files":[{"file_name":...},...]}
//        -> {"success":true,"data":{"presigned_urls":[{"presigned_url":...,"access_url":...},...]}}
//   PUT  presigned_url  stores the body (in memory, while the server runs)
//   GET  access_url     gives those bytes back
// Listens on http://127.0.0.1:5080 unless --urls says otherwise.
using System.Collections.Concurrent;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

var stored = new ConcurrentDictionary<string, (byte[] Bytes, string ContentType)>();

app.MapPost("/v2/files/presigned-urls", (JsonElement body, HttpRequest request) =>
{
    var baseUrl = $"{request.Scheme}://{request.Host}{request.PathBase}";
    var urls = body.GetProperty("files").EnumerateArray().Select(file =>
    {
        var id = Guid.NewGuid().ToString("N");
        var name = Uri.EscapeDataString(file.GetProperty("file_name").GetString());
        return new { presigned_url = $"{baseUrl}/upload/{id}", access_url = $"{baseUrl}/files/{id}/{name}" };
    }).ToList();
    return Results.Json(new { success = true, data = new { presigned_urls = urls } });
});

app.MapPut("/upload/{id}", async (string id, HttpRequest request) =>
{
    using var buffer = new MemoryStream();
    await request.Body.CopyToAsync(buffer);
    stored[id] = (buffer.ToArray(), request.ContentType ?? "application/octet-stream");
    return Results.Ok();
});

app.MapGet("/files/{id}/{name}", (string id) =>
    stored.TryGetValue(id, out var file) ? Results.Bytes(file.Bytes, file.ContentType) : Results.NotFound());

app.Run();
