/*
 * Logs the command as JSON and hands its PackageIds to the token repository together with the
 * literal true. The repository's bool is returned unchanged. No lookup or validation happens in
 * this handler.
 */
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
    /// Sent by MarketplaceValidatePaymentCommandHandler once a payment is validated: marks the
    /// external sign-up that chose one of the paid packages as paid, so the expiration job leaves
    /// it alone.
    /// </summary>
    public class PaymentComplateForExternalSignupCommandHandler : ICommandHandler<MarketplaceMakePaymentPackageIds, bool>
    {
        private readonly ITokenRepository _tokenRepository;
        private readonly ILogger<PaymentComplateForExternalSignupCommandHandler> _logger;

        public PaymentComplateForExternalSignupCommandHandler(ITokenRepository tokenRepository, ILogger<PaymentComplateForExternalSignupCommandHandler> logger)
        {
            _logger = logger;
            _tokenRepository = tokenRepository;
        }

        public bool Handle(MarketplaceMakePaymentPackageIds command)
        {
            // The synchronous path blocks on HandleAsync through .Result, so any failure surfaces
            // wrapped in an AggregateException.
            return HandleAsync(command).Result;
        }

        public async Task<bool> HandleAsync(MarketplaceMakePaymentPackageIds command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // PackageIds is not checked here. A null or empty list reaches the repository as it
            // is.
            return await _tokenRepository.UpdateSignupToDalsalixAppFromExteranlSourcePayment(command.PackageIds, true);
        }
    }
}
