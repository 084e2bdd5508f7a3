namespace Dalsalix.Blocks.Business.Signature.Services.Commands.DraraVan;

/// <summary>
/// Carries the SAML response posted by the identity provider.
/// </summary>
public class SamlCommand
{
    public string SAMLRespose { get; set; }
}
