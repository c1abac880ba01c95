/*
 * Uploads a captured image in two HTTP steps. The bitmap is encoded to PNG in memory, the API is
 * asked for a presigned URL for that file name and byte count, and the PNG bytes are then sent
 * with PUT to the returned URL. UploadCaptureAsync returns the URL for reaching the file on
 * success and an empty string when either step fails.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Media.Imaging;
using Fenravik.Core;
using Fenravik.Core.Enums;
using Fenravik.Core.Models.Request;
using Fenravik.Core.Models.Response;
using Fenravik.Core.Services;

namespace ezCapture.Service;

public class FileUploadHelper
{
    public static async Task<string> UploadCaptureAsync(BitmapSource bitmapSource, string fileName, UploadFileSender sender)
    {
        // The stream is disposed when the method ends, after the upload has read it.
        using var memoryStream = EncodeBitmapSourceToPng(bitmapSource);

        var presignedUrl = await RequestPresignedUrlAsync(fileName, memoryStream.Length, sender);
        if (presignedUrl == null)
            return string.Empty;

        // A failed PUT returns an empty string too, since the access URL would name nothing.
        if (!await UploadImageToCdnAsync(presignedUrl.Presigned_url, memoryStream))
            return string.Empty;

        return presignedUrl.Access_url;
    }

    private static MemoryStream EncodeBitmapSourceToPng(BitmapSource bitmapSource)
    {
        var memoryStream = new MemoryStream();

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
        encoder.Save(memoryStream);

        // Rewinds after saving so StreamContent sends the PNG from its first byte; without it the
        // PUT would send an empty body.
        memoryStream.Seek(0, SeekOrigin.Begin);

        return memoryStream;
    }

    private static async Task<ResponseFileUploadPresignedUrModel?> RequestPresignedUrlAsync(string fileName, long fileSize, UploadFileSender sender)
    {
        var fileList = new List<RequestFileUploadFileModel>
        {
            new(fileName, fileSize)
        };

        var requestModel = new RequestFileUploadModel(
            new RequestFileUploadContextModel(sender), fileList);

        ResponseCommonModel<ResponseFileUploadModel>? response = null;

        try
        {
            var headers = await ApiManager.GetCreatedHeadersAsync("", "", "", "", "", null); // null : 드위 토큰 x
            response =
                await ApiManager.Instance.PostAsync<ResponseCommonModel<ResponseFileUploadModel>>(
                    $"{EnvConfig.BaseApiUrl}/v2/files/presigned-urls", null, headers,
                    requestModel).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            // Only HTTP transport failures are caught here and treated like an unsuccessful
            // response; other exceptions reach the caller.
            response = null;
        }

        if (response == null || !response.Success)
            return null;

        // One file was requested, so only the first presigned entry is used; an empty list yields
        // null, and the upload then ends with an empty string.
        return response.Data.Presigned_urls.FirstOrDefault();
    }

    private static async Task<bool> UploadImageToCdnAsync(string storageUrl, MemoryStream memoryStream)
    {
        using var httpClient = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Put, storageUrl);
        request.Content = new StreamContent(memoryStream);
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("image/png");

        // Exceptions from SendAsync are not caught here and propagate out of UploadCaptureAsync.
        var uploadResponse = await httpClient.SendAsync(request);
        if (!uploadResponse.IsSuccessStatusCode)
        {
            var errorContent = await uploadResponse.Content.ReadAsStringAsync();
            return false;
        }
        return true;
    }
}
