/*
 * Request naming one task whose populated user roles are wanted; TaskId is required and checked by
 * the ObjectId attribute.
 */
using MongoDB.Bson;
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class GetPopulatedUserRolesCommand
    {
        [Required, ObjectId] public string TaskId { get; set; }
    }
}
