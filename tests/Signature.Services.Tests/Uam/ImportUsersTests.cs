using Xunit;

namespace Signature.Services.Tests.Uam;

/// <summary>
/// The import reads the uploaded Excel file from the storage service; the storage stand-in keeps no uploaded
/// content (its file links answer {}), so only the refusal before the download runs here.
/// </summary>
[Collection("service")]
public class ImportUsersTests : UamBase
{
    public ImportUsersTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ImportUsers_without_a_file_id_imports_nothing()
    {
        var (status, body) = await Send("ImportUsersCommand", new { FileId = "" });

        Assert.Equal(200, status);
        Assert.False((bool)body);
    }
}
