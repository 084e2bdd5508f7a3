/*
 * Writes a SchemaConfiguration entity back to the current tenant's MongoDB database by replacing
 * the stored document whose ItemId matches. The tenant is read from the security context on each
 * call, and the collection is named after the type plus an s.
 */
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands.SchemaConfiguration;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.AttributedEntityDefinition;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Service.DataContext
{
    /// <summary>
    /// Both injected dependencies are used on every call; the class keeps no other state.
    /// </summary>
    public class UpdateSchemaConfigurationRepository : IUpdateSchemaConfigurationRepository
    {
        private readonly DalsalixBlocks.Genesis.Framework.Infrastructure.IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly ISecurityContextProvider _securityContextProvider;

        public UpdateSchemaConfigurationRepository(
            DalsalixBlocks.Genesis.Framework.Infrastructure.IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider,
            ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Builds an ItemId filter and calls FindOneAndReplaceAsync, which by default returns the
        /// document as it was before replacement, or null when none matched. It does not upsert, so
        /// true means an existing document was replaced, while an unknown ItemId inserts nothing
        /// and yields false.
        /// </summary>
        public async Task<bool> UpdateSchemaConfiguration(UpdateSchemaConfigurationCommand request, DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons.SchemaConfiguration requestEntity)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            // The collection name is the type name plus s, giving SchemaConfigurations.
            var collection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons.SchemaConfiguration>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons.SchemaConfiguration) + "s");

            var filter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons.SchemaConfiguration>.Filter.Eq(x => x.ItemId, requestEntity.ItemId);

            var result = await collection.FindOneAndReplaceAsync<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons.SchemaConfiguration>(filter, requestEntity);

            return result != null;
        }
    }
}
