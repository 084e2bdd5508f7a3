/*
 * Contract for getting a token response from a JWT and an organization id.
 */
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Adhoc;


namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public interface IIdentityHelperService
{
    Task<TokenResponse> GetEcapTokenFromJwtToken(string jwtToken, string orgId);
}
