using Dalsalix.Arc.Entities.ArcCampaign;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

/// <summary>
/// Looks up and updates a campaign config by organization and sender email through the repository.
/// This handler does no logging.
/// </summary>
public class UpdateCampaignConfigFromEmailCommandHandler : ICommandHandler<UpdateCampaignConfigFromEmailCommand, ArcCampaignConfig>
{
    private readonly ILogger<UpdateCampaignConfigFromEmailCommandHandler> _logger;
    private readonly IExternalIssueRepository _externalIssueRepository;

    public UpdateCampaignConfigFromEmailCommandHandler(ILogger<UpdateCampaignConfigFromEmailCommandHandler> logger,
        IExternalIssueRepository externalIssueRepository)
    {
        _logger = logger;
        _externalIssueRepository = externalIssueRepository;
    }

    public ArcCampaignConfig Handle(UpdateCampaignConfigFromEmailCommand command)
    {
        throw new NotImplementedException();
    }

    public async Task<ArcCampaignConfig> HandleAsync(UpdateCampaignConfigFromEmailCommand command)
    {

        // Only OrganizationId and FromEmail are passed on; any other command fields have no effect
        // here.
        return await _externalIssueRepository.UpdateCampaignConfigFromEmailByOrganization(command.OrganizationId, command.FromEmail);
    }
}
