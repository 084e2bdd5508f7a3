/*
 * Records a change of assignee on a task: the user, the role, who made the change, and an
 * Operation code limited by Range to 0, 1 or 2; every field is required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class HandleAssigneeChangeCommand
    {
        [Required, NotNullOrEmpty] public string TaskId { get; set; }
        [Required, NotNullOrEmpty] public string UserId { get; set; }
        [Required, NotNullOrEmpty] public string ChangedBy { get; set; }
        [Required, NotNullOrEmpty] public string Role { get; set; }
        [Required, Range(0, 2)] public int Operation { get; set; }
    }
}
