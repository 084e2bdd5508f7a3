/*
 * Queries the tenant's "RestFunctions" MongoDB collection by function id, answering existence and
 * role-permission checks with untyped documents and returning a full typed record, each call
 * resolving the current tenant's data context anew.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.RestIntegration;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;

internal class FunctionsRepository : IFunctionsRepository
{
    private readonly IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider;

    public FunctionsRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider)
    {
        this.blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
    }
    
    public Task<bool> FunctionIdExistsAsync(string functionId)
    {
        var filter = Builders<BsonDocument>.Filter.Eq("_id", functionId);

        return blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<BsonDocument>("RestFunctions")
            .Find(filter)
            .AnyAsync();
    }

    public Task<RestFunction> GetRestFunctionAsync(string functionId)
    {
        // This matches on "ItemId" rather than "_id", and FirstAsync throws when no document
        // matches, unlike the AnyAsync checks, which return false.
        var filter = Builders<RestFunction>.Filter.Eq("ItemId", functionId);

        return blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<RestFunction>("RestFunctions")
            .Find(filter)
            .FirstAsync();
    }

    public Task<bool> HaveRolesAllowedToExecuteAsync(string functionId, IEnumerable<string> roles)
    {
        // When RolesAllowedToExecute is an array, $in matches if it shares at least one value with
        // roles, so an empty roles list matches nothing and yields false.
        var filter = Builders<BsonDocument>.Filter.Eq("_id", functionId) &
                     Builders<BsonDocument>.Filter.In("RolesAllowedToExecute", roles);

        return blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<BsonDocument>("RestFunctions")
            .Find(filter)
            .AnyAsync();
    }
}
