/*
 * Holds the key-store key whose non-blank value marks the site as down for maintenance.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Application;

public static class ApplicationConstants
{
    public const string MAINTENANCE_KEY = "signature.app.maintenance.marker";
}
