/*
 * Defines one role within a role group, with an Order and WorkingDay marked GreaterThan(0), a
 * non-empty group and name, and the task permissions it grants.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.PersonService
{
    public class DynamicRole
    {
        public string ItemId { get; set; }
        [Required, GreaterThan(0)] public int Order { get; set; }
        [Required, NotNullOrEmpty] public string RoleGroup { get; set; }
        [Required, NotNullOrEmpty] public string RoleName { get; set; }
        public string DisplayName { get; set; }
        public int RequiredPersonNumber { get; set; }
        [Required, GreaterThan(0)] public int WorkingDay { get; set; }
        /// <summary>
        /// Starts as an empty array, so readers can enumerate it without a null check unless a
        /// caller assigns null.
        /// </summary>
        public string[] TaskPermissions { get; set; } = Array.Empty<string>();
    }
}
