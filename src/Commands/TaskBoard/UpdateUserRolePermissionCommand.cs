/*
 * Carries a user id and the role names to set for that user; both the id and the Roles array are
 * required and non-empty.
 */
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class UpdateUserRolePermissionCommand
    {
        [Required, NotNullOrEmpty] public string UserId { get; set; }
        [Required, NotNullOrEmpty] public string[] Roles { get; set; }
    }
}
