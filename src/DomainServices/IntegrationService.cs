/*
 * Wraps any payload in an integration event and publishes it to the "Arc.Integration.Exchange"
 * exchange. Each event gets a fresh correlation ID, the fixed source name "SignatureBusiness", and
 * the payload and current security context serialized as JSON strings. The whole event is logged
 * before sending.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Integration.Driver.Entities;
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class IntegrationService
    {
        private readonly ILogger<IntegrationService> _logger;
        private readonly IServiceClient _serviceClient;
        private readonly ISecurityContextProvider _securityContextProvider;
        public IntegrationService(
            ILogger<IntegrationService> logger, IServiceClient serviceClient, ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _serviceClient = serviceClient;
            _securityContextProvider = securityContextProvider;
        }

        public void FireIntegrationEvent(object payload, string eventName)
        {
            var evt = new ArcIntegrationEvent
            {
                CorrelationId = Guid.NewGuid().ToString(),
                EventName = eventName,
                SourceName = "SignatureBusiness",

                Payload = JsonConvert.SerializeObject(payload),
                SecurityContext = JsonConvert.SerializeObject(_securityContextProvider.GetSecurityContext())
            };
            _logger.LogInformation($"Firing Integration event at Time - {DateTime.Now} - Event - {JsonConvert.SerializeObject(evt)}");
            // The bool type argument is the expected reply type, and this method ignores the
            // result of the send.
            _serviceClient.SendToExchange<bool>("Arc.Integration.Exchange", evt, _securityContextProvider.GetSecurityContext());
        }
    }
}
