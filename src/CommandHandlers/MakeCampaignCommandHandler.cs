/*
 * Accepts a campaign creation request, validates it, stores its details under a newly generated id
 * and then queues a message that names only that id. A failed validation returns the joined error
 * messages and stores and queues nothing. The response carries the new id, which links the caller,
 * the stored record and the queued message.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class MakeCampaignCommandHandler : ICommandHandler<MakeCampaignCommand, MakeCampaignResponse>
    {
        private readonly MakeCampaignValidator _validator;
        private readonly ILogger<MakeCampaignCommandHandler> _logger;
        private readonly IExternalRepository _repo;
        private readonly IServiceClient _client;
        public MakeCampaignCommandHandler(MakeCampaignValidator validator, ILogger<MakeCampaignCommandHandler> logger, IExternalRepository repo, IServiceClient client)
        {
            _validator = validator;
            _logger = logger;
            _repo = repo;
            _client = client;
        }
        public MakeCampaignResponse Handle(MakeCampaignCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<MakeCampaignResponse> HandleAsync(MakeCampaignCommand command)
        {
            // Message-template placeholders are used here, so the type name, method name, time and
            // serialized command go to the logger as separate arguments.
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
            MethodInfo.GetCurrentMethod().DeclaringType.FullName,
            MethodInfo.GetCurrentMethod().Name,
            DateTime.Now, JsonConvert.SerializeObject(command));

            ValidationResult result = _validator.Validate(command);
            if (!result.IsValid)
            {
                // Join turns each failure into text and puts a semicolon and a space between them,
                // so two failures come out as "first; second" with no campaign id set.
                return new MakeCampaignResponse
                {
                    Error = string.Join("; ", result.Errors)
                };
            }

            string campaignId = Guid.NewGuid().ToString();
            // The insert is awaited before anything is queued, so a record with this id exists
            // before a message naming it is sent, and if the insert throws, no message goes out.
            await _repo.InsertArcCampaignExternalRequest(new ArcCampaignExternalRequest()
            {
                ItemId = campaignId,
                OrganizationId = command.OrganizationId,
                IsGraphQLQueryBySegmentWise = command.IsGraphQLQueryBySegmentWise,
                Segments = command.Segments,
                Type = command.Type,
                CampaignActionType = command.CampaignActionType,
                Name = command.Name,
                ScheduleDate = command.ScheduleDate,
                TimeZone = command.TimeZone,
                GetEmailTemplateUrl = command.GetEmailTemplateUrl,
                Source = command.Source
            });
            // The message holds only the id, so the command's other fields travel only through the
            // stored record.
            _client.SendToQueue<bool>("SignatureBusinessQueue", new ArcCampaignExternalRequestCommand
            {
                ItemId = campaignId
            });
            return new MakeCampaignResponse { CampaignId = campaignId };
        }
    }
}
