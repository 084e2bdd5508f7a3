/*
 * Contract to validate an encoded SAML token, extract its claims, and issue a JWT built from those
 * claims.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public interface IDraravanDomainService
{
    bool ValidateSamlToken(string encodedTokenString);
    DraravanClaims GetClaimsFromToken(string encodedTokenString);
    string MakeJwtTokenFromClaims(DraravanClaims claims);
}
