/*
 * Routes an email-receiving command straight to the email domain service and returns its boolean
 * result, with no validation or logging; the synchronous Handle throws, so only HandleAsync is
 * usable.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.EmailScannerService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class EmailReceivingCommandHandler : ICommandHandler<EmailReceivingCommand, bool>
    {
        private readonly EmailReceivingDomainService _emailReceivingDomainService;

        public EmailReceivingCommandHandler(EmailReceivingDomainService emailReceivingDomainService)
        {
            this._emailReceivingDomainService = emailReceivingDomainService;
        }

        public bool Handle(EmailReceivingCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> HandleAsync(EmailReceivingCommand command)
        {
            // The service call is awaited, so its exceptions reach whoever dispatched the command.
            return await _emailReceivingDomainService.ProcessAsync(command);
        }
    }
}
