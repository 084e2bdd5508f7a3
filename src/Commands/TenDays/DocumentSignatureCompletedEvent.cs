namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;

/// <summary>
/// Received when a document's signing is complete; its handler does not process it.
/// </summary>
public class DocumentSignatureCompletedEvent
{
}
