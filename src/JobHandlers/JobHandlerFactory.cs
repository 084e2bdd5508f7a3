/*
 * Maps job identifier strings to ready-made IJobHandler instances, so a scheduler can dispatch a
 * job by its code. Every handler is built once in the constructor through ActivatorUtilities,
 * which resolves its constructor arguments from the given service provider. The same instance then
 * serves every later lookup of that code.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers.Contracts;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class JobHandlerFactory : IJobHandlerFactory
    {
        public IServiceProvider _serviceProvider;
        public Dictionary<string, IJobHandler> dictionary;
        public JobHandlerFactory(IServiceProvider serviceProvider )
        {
            _serviceProvider = serviceProvider;
            // Collection-initializer entries call Add, so two JobIdentifierCodes with the same
            // value would throw ArgumentException while the factory is being constructed.
            dictionary = new Dictionary<string, IJobHandler>()
            {
                {JobIdentifierCodes.CheckMarketplacePlanValidityIdentifier, ActivatorUtilities.CreateInstance<CheckMarketplacePlanValidityJobHandler>(_serviceProvider) },
                {JobIdentifierCodes.TaskReminderIdentifier, ActivatorUtilities.CreateInstance<TaskReminderJobHandler>(_serviceProvider) },
                {JobIdentifierCodes.RenewMarketplacePlanIdentifier, ActivatorUtilities.CreateInstance<RenewMarketplacePlanJobHandler>(_serviceProvider) },
                { JobIdentifierCodes.AutoRenewalReminderIdentifier, ActivatorUtilities.CreateInstance<AutoRenewalReminderJobHandler>(_serviceProvider)},
                {JobIdentifierCodes.PaymentExpirationForExternalSignupIdentifier, ActivatorUtilities.CreateInstance<PaymentExpirationForExternalSignupJobHandler>(_serviceProvider) },
                {JobIdentifierCodes.DiscountEmailingProcess, ActivatorUtilities.CreateInstance<SendDuscountEmailJobHandler>(_serviceProvider)},
                {JobIdentifierCodes.SendScheduledABTestCampaignIdentifier, ActivatorUtilities.CreateInstance<SendScheduledABTestCampaignJobHandler>(_serviceProvider)},
                {JobIdentifierCodes.SendWinningABTestCampaignIdentifier, ActivatorUtilities.CreateInstance<SendWinningABTestCampaignJobHandler>(_serviceProvider)},
                {JobIdentifierCodes.AccountDeletionIdentifier, ActivatorUtilities.CreateInstance<DeleteAccountJobHandler>(_serviceProvider)}
            };
        }
        public IJobHandler GetHandler(string identifier)
        {
            // An unknown identifier yields null rather than an exception, so callers must
            // null-check the result. A null identifier makes ContainsKey throw
            // ArgumentNullException.
            if (!dictionary.ContainsKey(identifier))
            {
                return null;
            }
            return dictionary[identifier];
        }
    }
}
