/*
 * Creates random base64 client secrets and masks a secret's tail with asterisks.
 */
using System.Security.Cryptography;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

public class ClientSecretGenerator : IClientSecretGenerator
{
    public string GenerateRandomString()
    {
        using (var rng = RandomNumberGenerator.Create())
        {
            // 32 random bytes encode to 44 base64 characters, the last being one '=' pad.
            var bytes = new byte[32];
            rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }
    }


    public string MaskSecret(string clientSecret, int cutOffPoint)
    {

        // Keeps the first cutOffPoint characters, so "abcdef" with 2 gives "ab****"; a cut-off
        // past the length throws.
        var unMaskedPart = clientSecret.Substring(cutOffPoint);
        var maskedPart = clientSecret.Substring(0, cutOffPoint);
        var numMaskedCharacters = unMaskedPart.Length;
        var masked = new string('*', numMaskedCharacters);
        return maskedPart + masked;
    }
}
