/*
 * ImportUsersCommand names a file by FileId; ImportUsersValidationCommand adds nothing, so
 * validation takes the same input. Feature, SubRole and Icon describe a feature's app, role,
 * menus, sub-roles and icon, with Checked flags on both features and sub-roles.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class ImportUsersCommand
    {
        public string FileId { get; set; }
    }

    public class Feature
    {
        public string FeatureName { get; set; }

        public string AppName { get; set; }

        public string RoleName { get; set; }

        public string ItemId { get; set; }

        public List<string> Menus { get; set; }

        public List<SubRole> SubRoles { get; set; }
        public Icon Icon { get; set; }
        public bool Checked { get; set; }
    }

    public class SubRole
    {
        public string Parent { get; set; }
        public string RoleName { get; set; }
        public bool Checked { get; set; }
    }
    public class Icon
    {
        public string Role { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class ImportUsersValidationCommand : ImportUsersCommand
    {
    }
}
