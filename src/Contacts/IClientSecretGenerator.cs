/*
 * Contract for generating random client secrets and masking a secret at a given cut-off point.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public interface IClientSecretGenerator
{
    string GenerateRandomString();
    string MaskSecret(string clientSecret, int cutOffPoint);
}
