using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    /// <summary>
    /// Run by the scheduled PaymentExpirationForExternalSignup job: an external sign-up still
    /// unpaid, not declined and not expired a day after it was made is marked as declined by
    /// expiration (the repository marks one such sign-up per run).
    /// </summary>
    public class PaymentExpirationForExternalSignupCommandHandler : ICommandHandler<PaymentExpirationForExternalSignupCommand, bool>
    {
        /// <summary>
        /// How long an external sign-up may stay unpaid; no setting names it.
        /// </summary>
        private const int PaymentWindowInHours = 24;
        private readonly ITokenRepository _tokenRepository;
        private readonly ILogger<PaymentExpirationForExternalSignupCommandHandler> _logger;

        public PaymentExpirationForExternalSignupCommandHandler(ITokenRepository tokenRepository, ILogger<PaymentExpirationForExternalSignupCommandHandler> logger)
        {
            _logger = logger;
            _tokenRepository = tokenRepository;
        }

        public bool Handle(PaymentExpirationForExternalSignupCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<bool> HandleAsync(PaymentExpirationForExternalSignupCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // CreateDate is stored with DateTime.Now, so the cut-off is in local time too.
            return await _tokenRepository.UpdateSignupToDalsalixAppFromExteranlSource(DateTime.Now.AddHours(-PaymentWindowInHours));
        }
    }
}
