/*
 * Reads and edits tenant data held in MongoDB on behalf of the current caller. Adjust runs an
 * equality query on a caller-named collection and database and returns the matches as JSON, except
 * that one database name is routed to tenant and site lookups instead. AdjustUser rewrites a
 * user's roles and the matching person's organization list, then queues a command to rebuild the
 * user's role map. IsValid checks the current security context, and that same context also
 * supplies the default tenant and the modifier's identity.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Obsolete.Adjust;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;
public class AdjustRepository : IAdjustRepository
{
    private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly ITenants _tenant;
    private readonly IServiceClient _serviceClient;

    public AdjustRepository(
        IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider,
        ISecurityContextProvider securityContextProvider,
        ITenants tenants,
        IServiceClient serviceClient)
    {
        _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
        _securityContextProvider = securityContextProvider;
        _tenant = tenants;
        _serviceClient = serviceClient;
    }


    public async Task<AdjustResponse> Adjust(AdjustCommand adjustCommand)
    {
        // Equality filter on a caller-named field; for example, Prop "Status" with Val "Open"
        // matches documents whose Status equals "Open".
        var filter = Builders<BsonDocument>.Filter.Eq(adjustCommand.Prop, adjustCommand.Val);
        // A null DbContext falls back to the current caller's tenant id.
        string dbContext = adjustCommand.DbContext ?? _securityContextProvider.GetSecurityContext().TenantId;
        string dataContext = dbContext;

        // ToLower makes this match case-insensitive. In this branch Val is treated as a tenant id
        // and Coll picks the lookup, and any other Coll returns empty Data.
        if (dataContext.ToLower() == "tenantregistrations")
        {
            switch (adjustCommand.Coll)
            {
                case "Tenants":
                    return new AdjustResponse { Data = JsonConvert.SerializeObject(_tenant.GetTenantByID(adjustCommand.Val)) };
                case "Sites":
                    return new AdjustResponse { Data = JsonConvert.SerializeObject(_tenant.GetSitesByTenantId(adjustCommand.Val)) };
                default:
                    return new AdjustResponse { Data = string.Empty };
            }
        }

        // A null Coll becomes an empty collection name. Each document is mapped to plain .NET
        // values so Json.NET serializes ordinary dictionaries, and no matches gives "[]".
        var results = (await _blocksMongoDbDataContextProvider.GetTenantDataContext(dataContext)
            .GetCollection<BsonDocument>(adjustCommand.Coll ?? "")
            .FindAsync(filter)).ToList().ConvertAll(BsonTypeMapper.MapToDotNetValue);

        return new AdjustResponse { Data = JsonConvert.SerializeObject(results) };
    }

    public async Task<bool> AdjustUser(AdjustUserCommand command)
    {
        // Collection names come from the type name plus "s", giving "Users" and "Persons".
        var userCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s");
        var personCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s");
        var user = await userCollection.Find(x => x.ItemId == command.UserId).FirstOrDefaultAsync();
        if (user == null) return false;
        // The person must be created by this user and share the user's email; either lookup
        // missing returns false before any write.
        var person = await personCollection.Find(x => x.CreatedBy == user.ItemId && x.Email == user.Email).FirstOrDefaultAsync();
        if (person == null) return false;

        var userUpdate = Builders<User>.Update.Set(x => x.Roles, command.Roles);
        // These two updates run one after the other, so roles are written before the organization
        // list.
        await userCollection.UpdateOneAsync(x => x.ItemId == user.ItemId, userUpdate);

        var personUpdate = Builders<Person>.Update.Set(x => x.OrganizationList, command.OrganizationList);
        await personCollection.UpdateOneAsync(x => x.ItemId == person.ItemId, personUpdate);

        // The message is sent only after both updates, and the method returns true without
        // inspecting the send's result.
        _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand
        {
            Email = user.Email,
            FromClassName = nameof(AdjustRepository),
            SendDateTime = DateTime.Now,
            ServiceName = "SignatureBusiness",
            OrganizationId = String.Empty,
            ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
            ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email
        });

        return true;
    }

    public bool IsValid()
    {
        // Both conditions must hold: an exact "globaladmin" role and one specific email.
        var roles = _securityContextProvider.GetSecurityContext().Roles;
        var email = _securityContextProvider.GetSecurityContext().Email;
        return roles.Contains("globaladmin") && email.Equals("admin@company.example");
    }
}
