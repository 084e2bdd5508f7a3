/*
 * Uploads a workbook of three user rows through the helpers imported from ImportTests and runs
 * ImportUsersCommand on its file id. The result workbook is found by the upload name plus
 * _Import_Result. It carries one outcome per row in the column after the eight input columns. The
 * test then checks roles, memberships and role maps for the existing user and for the one the
 * import creates.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;
using static Signature.Services.Tests.Signature.ImportTests;

namespace Signature.Services.Tests.Uam;

/// <summary>
/// The import reads the uploaded workbook from the storage stand-in and writes each row's result into a copy that it uploads back.
/// </summary>
[Collection("service")]
public class ImportUsersTests : UamBase
{
    public ImportUsersTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ImportUsers_adds_a_known_user_to_the_organization_creates_a_new_one_and_skips_an_invalid_row()
    {
        // The known user starts with a person that has no organization and a connection from user
        // to person, the same shape Seed.User leaves.
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", Org }, { "Name", "Org" } });
        var (known, person) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        await Coll("Users").InsertOneAsync(new BsonDocument { { "_id", known }, { "UserName", "known@127.0.0.1" }, { "Email", "known@127.0.0.1" }, { "Roles", new BsonArray { "appuser" } } });
        await Coll("Persons").InsertOneAsync(new BsonDocument { { "_id", person }, { "CreatedBy", known }, { "Email", "known@127.0.0.1" }, { "OrganizationList", new BsonArray() } });
        await Coll("Connections").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "ParentEntityID", known }, { "ParentEntityName", "User" }, { "ChildEntityID", person } });
        // The tenant id in the name keeps this test's upload and result apart from other runs.
        var name = $"users-{Tenant}";
        var fileId = await UploadXlsx(Service, name + ".xlsx",
            ["Salutation", "First Name", "Last Name", "Email", "Phone Number", "Language", "Role", "Feature(s)"],
            ["Mr", "Kim", "Known", "known@127.0.0.1", "", "English", "User", "Dalsalix Signature:::Campaign - Email Campaign"],
            ["Ms", "Nea", "New", "new@127.0.0.1", "", "German", "Admin", ""],
            ["Mr", "Bad", "Row", "bad@127.0.0.1", "", "Klingon", "User", "Campaign"]);

        var (status, body) = await Send("ImportUsersCommand", new { FileId = fileId });

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body);
        var results = UploadedSheet(Service, name + "_Import_Result.xlsx");
        // Row 0 is the header, rows 1 and 2 succeed, and row 3 fails with a message naming the
        // tenant and organization; column index 8 is the ninth column.
        Assert.Equal(["Import Result", "Successfully Created User", "Successfully Created User", "Failed to Create User. Data provided not valid. - Tenant : " + Tenant + " - Organization : " + Org],
            Enumerable.Range(0, 4).Select(r => results.GetRow(r).GetCell(8).StringCellValue));
        var roles = (await One("Users", "_id", known))["Roles"].AsBsonArray.Select(r => r.AsString).ToList();
        // The known user keeps appuser and gains these roles, each suffixed with Org; Superset
        // allows further roles beside them.
        Assert.Superset(new HashSet<string> { "appuser", "user_" + Org, "company_" + Org, "esig_" + Org, "campaign_" + Org, "campaignemail_" + Org }, roles.ToHashSet());
        Assert.Equal(Org, (await One("Persons", "_id", person))["OrganizationList"][0]["OrganizationId"].AsString);
        Assert.Contains(Org, (await Coll("UserRoleMaps").Find(new BsonDocument { { "UserId", known }, { "RoleName", "user_" + Org } }).SingleAsync())["Tags"].AsBsonArray);
        var created = (await One("Users", "UserName", "new@127.0.0.1"))["_id"].AsString;
        Assert.Equal(Org, (await One("Persons", "CreatedBy", created))["OrganizationList"][0]["OrganizationId"].AsString);
        // The new user from the Admin row gets an admin_ map tagged with Org alone.
        Assert.Equal(new BsonArray { Org }, (await Coll("UserRoleMaps").Find(new BsonDocument { { "UserId", created }, { "RoleName", "admin_" + Org } }).SingleAsync())["Tags"]);
    }
}
