/*
 * Handles an incoming integration event in three steps. It validates the event, hands its payload
 * to a handler chosen by event name, and then sends an acknowledgment with the event's correlation
 * id to a message exchange. The status is Failed unless a handler is found and finishes, which
 * sets it to Forwarded. So an invalid event or an unknown name is still acknowledged, but as
 * Failed. The boolean result is whatever SendToExchange returns. Handle blocks on HandleAsync.
 */
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Integration.Driver.Entities;


namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.ArcIntegration;

    public class ArcIntegrationEventCommandHandler : ICommandHandler<ArcIntegrationEvent, bool>
    {
        private readonly ArcIntegrationEventValidator _validator;
        private readonly IIntegrationHandlerFactory _integrationHandlerFactory;
        private readonly ILogger<ArcIntegrationEventCommandHandler> _logger;
        private readonly IServiceClient _serviceClient;

        public ArcIntegrationEventCommandHandler(ArcIntegrationEventValidator validator,
            IIntegrationHandlerFactory integrationHandlerFactory, 
            ILogger<ArcIntegrationEventCommandHandler> logger,
            IServiceClient serviceClient)
        {
            _validator = validator;
            _integrationHandlerFactory = integrationHandlerFactory;
            _logger = logger;
            _serviceClient = serviceClient;
        }

        public bool Handle(ArcIntegrationEvent command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<bool> HandleAsync(ArcIntegrationEvent command)
        {
            // Logs the whole serialized command, payload included, before any validation.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {System.DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // Failed is the default, so every path that skips dispatch acknowledges as Failed.
            var status = MessageForwardStatus.Failed;
            var validationResult = _validator.Validate(command);
            if (validationResult.IsValid)
            {
                var integrationHandler = _integrationHandlerFactory.GetHandler(command.EventName);
                // A null handler means the factory has none for this event name, and the status
                // stays Failed.
                if (integrationHandler != null)
                {
                    // An exception here skips the acknowledgment entirely, because nothing catches
                    // it.
                    await integrationHandler.Handle(command.Payload);
                    status = MessageForwardStatus.Forwarded;
                }
            }
                
            var acknowledge = new ArcIntegrationAckEvent
            {
                AckStatus = status,
                CorrelationId = command.CorrelationId
            };
            _logger.LogInformation("Acknowledgement Result For Command - "+JsonConvert.SerializeObject(command)+" - Result - "+JsonConvert.SerializeObject(acknowledge));

            // The acknowledgment is sent on both the success and the failure path.
            return _serviceClient.SendToExchange<bool>("Arc.Integration.Acknowledgment.Exchange", acknowledge);
        }
    }
