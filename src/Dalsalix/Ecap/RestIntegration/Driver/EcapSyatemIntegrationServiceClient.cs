/*
 * Sends integration messages to the ECAP integration worker queue under the caller's security
 * context, with retry behaviour taken from each message.
 */
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;

namespace Dalsalix.Ecap.RestIntegration.Driver
{
    public class EcapSyatemIntegrationServiceClient : IEcapSyatemIntegrationServiceClient
    {
        private readonly IServiceClient serviceBus;
        private readonly ISecurityContextProvider securityContextProvider;

        public EcapSyatemIntegrationServiceClient(IServiceClient serviceBus, ISecurityContextProvider securityContextProvider)
        {
            this.serviceBus = serviceBus;
            this.securityContextProvider = securityContextProvider;
        }

        public void EnqueueIntegrationMessage(IntegrationMessage integrationMessage)
        {
            // The context is read on each call, so every message carries the identity current at
            // the time it is queued.
            var securityContext = securityContextProvider.GetSecurityContext();
            // Retry count and spacing come from the message: MaxRetry retries, and a
            // DelayInMillisecondsBetweenRetries of 1500 gives a 1.5 second TimeSpan.
            serviceBus.SendToQueue<bool>(
                "ECAP-INTEGRATION-WORKER-QUEUE",
                integrationMessage,
                securityContext,
                integrationMessage.MaxRetry,
                TimeSpan.FromMilliseconds(integrationMessage.DelayInMillisecondsBetweenRetries));
        }
    }
}
