using Dalsalix.Arc.Entities.ArcShareService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Request;

/// <summary>
/// Asks who an entity is shared with; TimelineEntityName names the timeline that holds its share
/// events.
/// </summary>
public class GetShareDetailsCommand
{
    public string EntityId { get; set; }
    public string EntityName { get; set; }
    public string TimelineEntityName { get; set; }
}

public class GetShareDetailsResponse : CommandResponse
{
    public List<OrganizationShareInfo> OrganizationsShareInfo { get; set; } = new List<OrganizationShareInfo>();
    public List<UserShareInfo> UsersShareInfo { get; set; } = new List<UserShareInfo>();
}
