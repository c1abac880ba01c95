// Stand-in for the maker's framework HTTP client Fenravik.Core.Services.ApiManager.
// Bodies go out as JSON and answers are read as JSON, with snake_case names (presigned_urls, access_url, ...).
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace Fenravik.Core.Services;

public class ApiManager
{
    private static readonly Lazy<ApiManager> _instance = new(() => new ApiManager());
    public static ApiManager Instance => _instance.Value;

    private static readonly JsonSerializerOptions _jsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private readonly HttpClient _httpClient = new();

    /// <summary>
    /// Request headers of the client; empty values are left out, and a null token sends no Authorization.
    /// </summary>
    public static Task<Dictionary<string, string>> GetCreatedHeadersAsync(string clientId, string appName, string appVersion, string osVersion, string languageCode, string token)
    {
        var headers = new Dictionary<string, string>
        {
            ["X-Client-Id"] = clientId,
            ["X-App-Name"] = appName,
            ["X-App-Version"] = appVersion,
            ["X-OS-Version"] = osVersion,
            ["Accept-Language"] = languageCode,
            ["Authorization"] = string.IsNullOrEmpty(token) ? null : $"Bearer {token}"
        };
        return Task.FromResult(headers.Where(h => !string.IsNullOrEmpty(h.Value)).ToDictionary());
    }

    /// <summary>
    /// Posts body as JSON and reads the JSON answer as T. A refused connection or a non-success status
    /// throws HttpRequestException.
    /// </summary>
    public async Task<T> PostAsync<T>(string url, CancellationToken? cancellationToken, Dictionary<string, string> headers, object body)
    {
        var token = cancellationToken ?? CancellationToken.None;
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(body, options: _jsonOptions) };
        foreach (var header in headers)
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);

        using var response = await _httpClient.SendAsync(request, token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(_jsonOptions, token).ConfigureAwait(false);
    }
}
