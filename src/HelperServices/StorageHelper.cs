using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

/// <summary>
/// Reads and writes files of the platform's storage service over HTTP, with the caller's access
/// token. Failures are logged and reported as null, Stream.Null or false.
/// </summary>
public class StorageHelper
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;
    private readonly ILogger<StorageHelper> _logger;

    public StorageHelper(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<StorageHelper> logger)
    {
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// A stored file's id, name and download address.
    /// </summary>
    public class FileData
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    private string StorageUrl(string path) =>
        _configuration["Microservice_Base_Url"] + "/" + _configuration["StorageServiceBaseUrl_Version"] + "/StorageService/" + path;

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string accessToken, HttpContent content = null)
    {
        using var request = new HttpRequestMessage(method, url) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return await _httpClientFactory.CreateClient().SendAsync(request);
    }

    public async Task<FileData[]> GetFileInfosAsync(string[] fileIds, string accessToken)
    {
        var response = await SendAsync(HttpMethod.Post, StorageUrl("StorageQuery/GetFiles"), accessToken, JsonContent.Create(new { ItemIds = fileIds }));
        if (response.IsSuccessStatusCode) return await response.Content.ReadFromJsonAsync<FileData[]>();

        _logger.LogError("Storage file lookup failed with {StatusCode} for {FileIds}", response.StatusCode, string.Join(",", fileIds));
        return null;
    }

    /// <summary>
    /// The whole file in memory, or Stream.Null when it cannot be downloaded.
    /// </summary>
    public async Task<Stream> GetFileStream(FileData file, string accessToken)
    {
        var response = await SendAsync(HttpMethod.Get, file.Url, accessToken);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Storage download failed with {StatusCode} for {FileId}", response.StatusCode, file.ItemId);
            return Stream.Null;
        }

        var stream = new MemoryStream();
        await response.Content.CopyToAsync(stream);
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// Uploads the stream as file fileId; metaData is stored with it, and tags is a JSON array
    /// text.
    /// </summary>
    public async Task<bool> SaveIntoStorage(MemoryStream stream, string fileId, string fileName, string accessToken,
        Dictionary<string, object> metaData, string parentDirectoryId, string tags)
    {
        var payload = new
        {
            ItemId = fileId,
            Name = fileName,
            MetaData = metaData,
            ParentDirectoryId = parentDirectoryId,
            Tags = tags,
            Content = Convert.ToBase64String(stream.ToArray())
        };
        var response = await SendAsync(HttpMethod.Post, StorageUrl("StorageCommand/UploadFile"), accessToken, JsonContent.Create(payload));
        if (!response.IsSuccessStatusCode)
            _logger.LogError("Storage upload failed with {StatusCode} for {FileId}", response.StatusCode, fileId);
        return response.IsSuccessStatusCode;
    }
}
