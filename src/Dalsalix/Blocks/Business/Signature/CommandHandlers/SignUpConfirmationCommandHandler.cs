/*
 * Forwards a sign-up confirmation to a message queue as an EnableCampaignCommand, using the queue
 * name stored under ApiConfiguration:SendingQueName, and returns the queue client's boolean
 * result.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
#endregion

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{    
    public class SignUpConfirmationCommandHandler : ICommandHandler<SignUpConfirmationCommand, bool>
    {
        private readonly IConfiguration _configuration;
        private readonly IServiceClient _serviceClient;
        private  ILogger<SignUpConfirmationCommandHandler> _logger;

        public SignUpConfirmationCommandHandler( IServiceClient serviceClient, ILogger<SignUpConfirmationCommandHandler> logger, IConfiguration configuration)
        {
            _configuration = configuration;
            _logger = logger;
            _serviceClient = serviceClient;
        }

        public bool Handle(SignUpConfirmationCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> HandleAsync(SignUpConfirmationCommand command)
        {
            // The command is converted by a JSON round trip: serializing it and deserializing the
            // result as EnableCampaignCommand copies every property whose name matches. The same
            // conversion is done again below for the actual send.
            _logger.LogInformation($"Looking here-{_configuration.GetSection("ApiConfiguration:SendingQueName").Value}-" +
                                   $"{JsonConvert.DeserializeObject<EnableCampaignCommand>(JsonConvert.SerializeObject(command))}");
            // Task.Run moves the synchronous SendToQueue call onto a thread-pool thread so the
            // method can be awaited.
            return await  Task.Run((() =>
            {
                return _serviceClient.SendToQueue<bool>(_configuration.GetSection("ApiConfiguration:SendingQueName").Value,
                       JsonConvert.DeserializeObject<EnableCampaignCommand>(JsonConvert.SerializeObject(command)));
            }));
        }
    }
}
