/*
 * Holds the e-signature configurations found, as a list that may be null.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetESignatureConfigurationResponse
{
	public List<ESignatureConfiguration>? ESignatureConfigurations { get; set; }
}
