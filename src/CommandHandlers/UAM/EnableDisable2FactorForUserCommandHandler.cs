/*
 * Turns two-factor authentication on or off for a user, based on the command's TwoFactorEnabled
 * flag. Enabling first verifies the submitted code against the TwoFactorId through the two-factor
 * service and updates the repository only if that check passes. Disabling updates the repository
 * directly, with no code. Success reflects the repository update on both paths, except after a
 * failed verification, which returns the service's error message instead.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.TwoFactorAuthentication.Contracts;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class EnableDisable2FactorForUserCommandHandler : ICommandHandler<EnableDisable2FactorForUserCommand, EnableDisable2FactorForUserResponse>
    {
        private readonly ILogger<EnableDisable2FactorForUserCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly ITwoFactorAuthenticationService _twoFactorAuthenticationService;
        public EnableDisable2FactorForUserCommandHandler(ITwoFactorAuthenticationService twoFactorAuthenticationService, ILogger<EnableDisable2FactorForUserCommandHandler> logger, IRequestRepository requestRepository)
        {
            _logger = logger;
            _requestRepository = requestRepository;
            _twoFactorAuthenticationService = twoFactorAuthenticationService;
        }
        public EnableDisable2FactorForUserResponse Handle(EnableDisable2FactorForUserCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<EnableDisable2FactorForUserResponse> HandleAsync(EnableDisable2FactorForUserCommand command)
        {
            // Only the flag and TwoFactorId are logged; TwoFactorCode is left out of the
            // serialized object.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(new { command.TwoFactorEnabled, command.TwoFactorId })}");

            if (command.TwoFactorEnabled)
            {
                return await Enable2Fa(command);
            }

            return await Disable2Fa();
        }

        private async Task<EnableDisable2FactorForUserResponse> Enable2Fa(EnableDisable2FactorForUserCommand command)
        {
            var verify2FaCode = new Verify2FactorAuthenticationCodeQuery()
            {
                TwoFactorCode = command.TwoFactorCode,
                TwoFactorId = command.TwoFactorId
            };

            var verifyResponse = await _twoFactorAuthenticationService.Verify2FactorAuthenticationCodeAsync(verify2FaCode);

            if (verifyResponse.Success)
            {
                // On this path command.TwoFactorEnabled is always true, so this call enables 2FA,
                // and Success is whatever the repository returns.
                var isEnabled = await _requestRepository.EnableDisableUser2Fa(command.TwoFactorEnabled);
                return new EnableDisable2FactorForUserResponse
                {
                    Success = isEnabled
                };
            }

            // Verification failed, so the repository is not touched and Success is false, copied
            // from the verify response.
            return new EnableDisable2FactorForUserResponse
            {
                Errors = new[] { verifyResponse.ErrorMessage },
                Success = verifyResponse.Success
            };
        }

        private async Task<EnableDisable2FactorForUserResponse> Disable2Fa()
        {
            // isEnabled holds whether the repository update succeeded, not the resulting 2FA
            // state.
            var isEnabled = await _requestRepository.EnableDisableUser2Fa(false);
            return new EnableDisable2FactorForUserResponse
            {
                Success = isEnabled
            };
        }
    }
}
