using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class ImportTests
{
    private readonly ServiceFixture _service;

    public ImportTests(ServiceFixture service) => _service = service;

    [Fact]
    public async Task GetColumnsWithMappedProperties_needs_a_file_id_and_answers_nothing_without_import_configuration()
    {
        var seed = new Seed(_service);
        var (status, body) = await _service.Send("commands", "GetColumnsWithMappedPropertiesCommand", new { FileId = "" }, seed.Context());
        Assert.Equal(200, status);
        Assert.Equal("FileId", (string)body["Errors"]["Errors"][0]["PropertyName"]);
        (_, body) = await _service.Send("commands", "GetColumnsWithMappedPropertiesCommand", new { FileId = "f1" }, seed.Context());
        Assert.Null(body["Properties"].ToObject<object>());
        Assert.Null((string)body["ExternalError"]);
    }

    [Fact]
    public async Task ImportUsers_without_a_file_id_imports_nothing()
    {
        var (status, body) = await _service.Send("commands", "ImportUsersCommand", new { FileId = "" }, new Seed(_service).Context());
        Assert.Equal(200, status);
        Assert.False((bool)body);
    }
}
