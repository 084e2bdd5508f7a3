/*
 * Checks an identification issuer and method pair against a fixed list of two accepted pairs held
 * in a static array.
 */
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.SecondaryEntities.Arc;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class SwisscomAuthenticationCredential
{
    private static Commands.AuthenticationCredentials[] ValidCredentials = new Commands.AuthenticationCredentials[] {
        new Commands.AuthenticationCredentials
        {
            IdentificationIssuer = "intrum-autoident",
            IdentificationIssuerMethod = "autoident"
        },
        new Commands.AuthenticationCredentials
        {
            IdentificationIssuer = "intrum-video",
            IdentificationIssuerMethod = "video"
        }
    };

    /// <summary>
    /// Both values must equal those of the same entry, with ordinal comparison, so the issuer of
    /// one entry paired with the method of the other returns false; null arguments never match
    /// because every entry sets both fields.
    /// </summary>
    public static bool IsValid(string IdentificationIssuer, string IdentificationIssuerMethod)
    {
        foreach (var cred in ValidCredentials)
        {
            if (cred.IdentificationIssuer == IdentificationIssuer
                && cred.IdentificationIssuerMethod == IdentificationIssuerMethod) return true;
        }
        return false;
    }
}
