namespace Dalsalix.Blocks.Business.Signature.Services.Utilities;

/// <summary>
/// Imported statically by the commands file, which uses none of its members yet.
/// </summary>
public static class Constants
{
}
