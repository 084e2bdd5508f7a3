/*
 * Named group within an organization whose read access HandleShareOfGroup edits. Plain user ids go
 * into IdsAllowedToRead. The AllUsers and AllOrgAdmins markers become organization-scoped role
 * names in RolesAllowedToRead.
 */
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class UserGroup : EntityBase
{
    public const string AllUsers = "*user*";
    public const string AllOrgAdmins = "*admin*";
    public string OrganizationId { get; set; }
    public string Name { get; set; }

    public void HandleShareOfGroup(List<string> revokeAccessFromUsers, List<string> shareAcessToUsers)
    {
        // Revokes run before adds, so an id in both lists ends up allowed. A null IdsAllowedToRead
        // stays null through these steps and ends as an empty array.
        var idsAllowedToRead = IdsAllowedToRead?.ToList();
        idsAllowedToRead?.RemoveAll(x => revokeAccessFromUsers?.Contains(x) ?? false);
        idsAllowedToRead?.AddRange(shareAcessToUsers?.Where(x => x != AllUsers && x != AllOrgAdmins).Distinct() ?? Enumerable.Empty<string>());
        IdsAllowedToRead = idsAllowedToRead?.Distinct().ToArray() ?? Array.Empty<string>();

        var rolesAllowedToRead = RolesAllowedToRead?.ToList() ?? new List<string>();
        // With OrganizationId "o1", revoking "*user*" removes roles containing "user_o1" or
        // "admin_o1", while revoking only "*admin*" removes "admin_o1". Contains matches
        // substrings.
        if (revokeAccessFromUsers?.Contains(AllUsers) ?? false)
        {
            rolesAllowedToRead?.RemoveAll(x => x.Contains($"user_{OrganizationId}"));
            rolesAllowedToRead?.RemoveAll(x => x.Contains($"admin_{OrganizationId}"));
        }
        else if (revokeAccessFromUsers?.Contains(AllOrgAdmins) ?? false)
            rolesAllowedToRead?.RemoveAll(x => x.Contains($"admin_{OrganizationId}"));


        // Adds run after removals, so a marker in both lists ends up granted, and Distinct below
        // drops duplicate roles.
        if (shareAcessToUsers?.Contains(AllUsers) == true)
        {
            rolesAllowedToRead.Add($"user_{OrganizationId}");
            rolesAllowedToRead.Add($"admin_{OrganizationId}");
        }
        else if (shareAcessToUsers?.Contains(AllOrgAdmins) == true)
            rolesAllowedToRead.Add($"admin_{OrganizationId}");

        RolesAllowedToRead = rolesAllowedToRead?.Distinct().ToArray() ?? Array.Empty<string>();
    }
}
