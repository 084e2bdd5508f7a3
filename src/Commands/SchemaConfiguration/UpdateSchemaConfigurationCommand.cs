namespace Dalsalix.Blocks.Business.Signature.Services.Commands.SchemaConfiguration;

/// <summary>
/// Request to replace a stored schema configuration; the repository takes the entity itself
/// alongside it.
/// </summary>
public class UpdateSchemaConfigurationCommand
{
}
