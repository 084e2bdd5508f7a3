/*
 * Holds the same fields as HandleAssigneeChangeCommand in a different order: a task, who made the
 * change, an Operation code from 0 to 2, and the affected user and role.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class HandleTaskOperationCommand
    {
        [Required, NotNullOrEmpty] public string TaskId { get; set; }
        [Required, NotNullOrEmpty] public string ChangedBy { get; set; }
        [Required, Range(0,2)] public int Operation { get; set; }
        [Required, NotNullOrEmpty] public string UserId { get; set; }
        [Required, NotNullOrEmpty] public string Role { get; set; }
    }
}
