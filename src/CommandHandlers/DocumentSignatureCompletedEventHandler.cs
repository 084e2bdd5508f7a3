/*
 * Declares a bool-result handler for DocumentSignatureCompletedEvent whose synchronous and
 * asynchronous methods both throw NotSupportedException, so dispatching the event to it always
 * fails.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

public class DocumentSignatureCompletedEventHandler : ICommandHandler<DocumentSignatureCompletedEvent, bool>
{
    public DocumentSignatureCompletedEventHandler()
    {
    }

    public bool Handle(DocumentSignatureCompletedEvent command)
    {
        throw new NotSupportedException();
    }

    public Task<bool> HandleAsync(DocumentSignatureCompletedEvent command)
    {
        throw new NotSupportedException();
    }
}
