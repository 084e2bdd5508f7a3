/*
 * Requests the e-signature configurations for one organization id.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetESignatureConfigurationCommand
{
	public string? OrganizationId { get; set; }
}
