/*
 * Scheduled job handler that ignores its string payload and submits a new, empty
 * PaymentExpirationForExternalSignupCommand through the CommandHandler, awaiting the call and
 * dropping its bool result. Because the command carries no data, nothing from the payload reaches
 * it.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    /// <summary>
    /// Payment Expiration For External Signup
    /// </summary>
    public class PaymentExpirationForExternalSignupJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        public PaymentExpirationForExternalSignupJobHandler(CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public async Task Handle(string scheduledEventCommand)
        {
            await _commandHandler.SubmitAsync<PaymentExpirationForExternalSignupCommand, bool>(new PaymentExpirationForExternalSignupCommand());
        }
    }
}
