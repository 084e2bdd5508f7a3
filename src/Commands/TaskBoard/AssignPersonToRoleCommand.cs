/*
 * Assigns a user to a task by id at a given Order, which must lie from 0 to Int32.MaxValue; both
 * ids must be non-empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class AssignPersonToRoleCommand
    {
        [Required, NotNullOrEmpty] public string TaskId { get; set; }
        [Required, NotNullOrEmpty] public string UserId { get; set; }
        [Required, Range(0, Int32.MaxValue)] public int Order { get; set; }
    }
}
