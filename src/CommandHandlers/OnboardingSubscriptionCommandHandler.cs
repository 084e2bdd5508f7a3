/*
 * Handles subscription onboarding events. The command is logged, validated asynchronously and then
 * passed to OnboardingSubscriptionService to create or update the subscription. The service's
 * response is returned unchanged.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class OnboardingSubscriptionCommandHandler : ICommandHandler<OnboardingSubscriptionCommand, OnboardingSubscriptionResponse>
    {
        private readonly ILogger<OnboardingSubscriptionCommandHandler> _logger;
        private readonly OnboardingSubscriptionValidator _validator;
        private readonly OnboardingSubscriptionService _service;

        public OnboardingSubscriptionCommandHandler(ILogger<OnboardingSubscriptionCommandHandler> logger, OnboardingSubscriptionValidator validator,
            OnboardingSubscriptionService service)
        {
            _logger = logger;
            _validator = validator;
            _service = service;
        }

        public OnboardingSubscriptionResponse Handle(OnboardingSubscriptionCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<OnboardingSubscriptionResponse> HandleAsync(OnboardingSubscriptionCommand command)
        {
            _logger.LogInformation($"IGB2B Subscription Onboarding - {MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var validationResult = await _validator.ValidateAsync(command, CancellationToken.None);

            if (!validationResult.IsValid)
            {
                // The full FluentValidation result goes back in Errors, so callers see each failed
                // rule, and the service is not called.
                return new OnboardingSubscriptionResponse() { Success = false, Errors = validationResult };
            }

            // The match on action is exact and case-sensitive. Only "SubscriptionCreated" creates;
            // any other value, including null or "subscriptionCreated", goes to
            // UpdateSubscription.
            var respons = command.action == "SubscriptionCreated" ? await _service.CreateSubscription(command) : await _service.UpdateSubscription(command);
            return respons;
        }
    }
}
