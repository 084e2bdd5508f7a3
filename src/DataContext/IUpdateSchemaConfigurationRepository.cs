using Dalsalix.Blocks.Business.Signature.Services.Commands.SchemaConfiguration;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public interface IUpdateSchemaConfigurationRepository
    {
        Task<bool> UpdateSchemaConfiguration(UpdateSchemaConfigurationCommand request, DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons.SchemaConfiguration requestEntity);
    }
}
