/*
 * Starts an A/B test campaign run by queueing a message for it. The command is validated, and the
 * A/B test record is looked up by its item id. Only if the record exists is a
 * MakeABTestCampaignCommand with the same id sent to the signature business queue.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class SendABTestCampaignCommandHandler : ICommandHandler<SendABTestCampaignCommand, SendABTestCampaignResponse>
    {
        private readonly SendABTestCampaignValidator _validator;
        private readonly ILogger<SendABTestCampaignCommandHandler> _logger;
        private readonly ICampaignRepository _repo;
        private readonly IServiceClient _client;

        public SendABTestCampaignCommandHandler(SendABTestCampaignValidator validator, ILogger<SendABTestCampaignCommandHandler> logger, ICampaignRepository repo, IServiceClient client)
        {
            _validator = validator;
            _logger = logger;
            _repo = repo;
            _client = client;
        }

        public async Task<SendABTestCampaignResponse> HandleAsync(SendABTestCampaignCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            var validationResult = _validator.Validate(command);

            // Validation failures are joined with "; " into Error and stop the handler before any
            // lookup.
            if (!validationResult.IsValid)
            {
                return new SendABTestCampaignResponse()
                {
                    Error = string.Join("; ", validationResult.Errors)
                };
            }

            // The organization argument is null here, unlike the scheduled and winning handlers,
            // which pass the command's organization id.
            var aBTestCampaign = await _repo.GetABTestCampaign(command.ItemId, null);
            if (aBTestCampaign == null)
            {
                return new SendABTestCampaignResponse()
                {
                    Error = "ABTestCampaign is not found."
                };
            }

            // The value returned by SendToQueue is not inspected. An empty success response
            // therefore means the record existed and the message was handed to the client, not
            // that the run completed.
            _client.SendToQueue<bool>("SignatureBusinessQueue", new MakeABTestCampaignCommand()
            {
                ItemId = command.ItemId
            });

            return new SendABTestCampaignResponse();
        }
    }
}
