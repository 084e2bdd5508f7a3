namespace Dalsalix.Blocks.Business.Signature.Services.Constants;

/// <summary>
/// Exception texts; imported statically by the business repository, which uses none yet.
/// </summary>
public static class ExceptionConstants
{
}
