/*
 * Covers the import commands that read an uploaded workbook. GetColumnsWithMappedProperties
 * matches the workbook's headings against the stored import configuration, and ImportUsers refuses
 * to run without a file id. UploadXlsx builds a one-sheet workbook with NPOI and posts it to the
 * platform-services storage endpoint, so the service can fetch it by the returned id.
 * UploadedSheet reads back a workbook that a job uploaded, taking it from the platform-services
 * log.
 */
using System.Net.Http.Json;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class ImportTests
{
    private readonly ServiceFixture _service;

    public ImportTests(ServiceFixture service) => _service = service;

    /// <summary>Uploads a one-sheet workbook of these rows to the storage stand-in, as StorageHelper does; returns its file id.</summary>
    internal static async Task<string> UploadXlsx(ServiceFixture service, string name, params string[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet("Users");
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
        var bytes = new MemoryStream();
        workbook.Write(bytes);
        var id = Guid.NewGuid().ToString();
        using var http = new HttpClient();
        (await http.PostAsync(service.PlatformServicesUrl + "/v1/StorageService/StorageCommand/UploadFile",
            JsonContent.Create(new { ItemId = id, Name = name, Content = Convert.ToBase64String(bytes.ToArray()) }))).EnsureSuccessStatusCode();
        return id;
    }

    /// <summary>The first sheet of the workbook that a job uploaded under this name, read from the stand-in's log.</summary>
    internal static ISheet UploadedSheet(ServiceFixture service, string name)
    {
        // Single fails if no upload, or more than one, carried this name in quotes.
        var line = service.PlatformServicesLog.Split('\n').Single(l => l.Contains("/StorageCommand/UploadFile") && l.Contains($"\"{name}\""));
        // A log line is method, path and body, so the JSON starts at the first brace. Its content
        // field holds the workbook in base64.
        var content = (string)JObject.Parse(line[line.IndexOf('{')..])["content"];
        return new XSSFWorkbook(new MemoryStream(Convert.FromBase64String(content))).GetSheetAt(0);
    }

    [Fact]
    public async Task GetColumnsWithMappedProperties_maps_the_headings_of_the_stored_workbook()
    {
        var seed = new Seed(_service);
        // PropertiesToColumnMap pairs each property key with a column name.
        await seed.Db.GetCollection<BsonDocument>("ArcEtlConfigurations").InsertOneAsync(new BsonDocument
        {
            { "_id", Guid.NewGuid().ToString() },
            { "ImportConfig", new BsonDocument("PropertiesToColumnMap", new BsonDocument { { "Email", "Email" }, { "Extra::Notes", "Remarks" } }) },
        });
        // The headings are one mapped column, one padded with spaces, one empty and one with no
        // mapping.
        var fileId = await UploadXlsx(_service, "contacts.xlsx", ["Email", " Notes ", "", "Age"]);

        var (status, body) = await _service.Send("commands", "GetColumnsWithMappedPropertiesCommand", new { FileId = fileId }, seed.Context());
        // A file id with no stored file behind it.
        var (_, missing) = await _service.Send("commands", "GetColumnsWithMappedPropertiesCommand", new { FileId = "f1" }, seed.Context());

        Assert.True(status == 200, body?.ToString());
        // Headings become property keys. Email stays as configured. " Notes " is trimmed and
        // matched to Extra::Notes, which keeps Remarks. Age has no mapping, so it becomes
        // Extra::Age with null. The empty heading is dropped.
        Assert.Equal(JObject.FromObject(new Dictionary<string, string> { ["Email"] = "Email", ["Extra::Notes"] = "Remarks", ["Extra::Age"] = null }), body["Properties"]);
        // A missing file comes back as ExternalError, not as a validation error.
        Assert.Equal("No file info found for file id f1", (string)missing["ExternalError"]);
    }

    [Fact]
    public async Task GetColumnsWithMappedProperties_needs_a_file_id_and_answers_nothing_without_import_configuration()
    {
        var seed = new Seed(_service);
        var (status, body) = await _service.Send("commands", "GetColumnsWithMappedPropertiesCommand", new { FileId = "" }, seed.Context());
        Assert.Equal(200, status);
        // An empty FileId fails validation on that property.
        Assert.Equal("FileId", (string)body["Errors"]["Errors"][0]["PropertyName"]);
        (_, body) = await _service.Send("commands", "GetColumnsWithMappedPropertiesCommand", new { FileId = "f1" }, seed.Context());
        // With no import configuration the answer is empty and no missing-file error is reported,
        // even though f1 does not exist.
        Assert.Null(body["Properties"].ToObject<object>());
        Assert.Null((string)body["ExternalError"]);
    }

    [Fact]
    public async Task ImportUsers_without_a_file_id_imports_nothing()
    {
        var (status, body) = await _service.Send("commands", "ImportUsersCommand", new { FileId = "" }, new Seed(_service).Context());
        Assert.Equal(200, status);
        // With an empty FileId the command returns false and imports nothing.
        Assert.False((bool)body);
    }
}
