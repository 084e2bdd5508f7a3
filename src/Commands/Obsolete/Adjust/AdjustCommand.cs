using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Obsolete.Adjust;

/// <summary>
/// Reads the documents of collection Coll whose field Prop equals Val. DbContext names the
/// database; without it the caller's tenant is used.
/// </summary>
public class AdjustCommand
{
    public string DbContext { get; set; }
    public string Coll { get; set; }
    public string Prop { get; set; }
    public string Val { get; set; }
}

/// <summary>
/// Data holds the found documents as JSON.
/// </summary>
public class AdjustResponse
{
    public string Data { get; set; }
}

/// <summary>
/// Replaces the roles of the user and the organization list of the user's person.
/// </summary>
public class AdjustUserCommand
{
    public string UserId { get; set; }
    public string[] Roles { get; set; }
    public List<OrganizationList> OrganizationList { get; set; }
}
