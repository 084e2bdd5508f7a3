/*
 * Task board shapes: BoradMembers goes in, Success with an Errors array comes out, UserRole pairs
 * an ItemId with Roles, and GetBoardMembersCommand carries BoardIds. No array has a default, so
 * each may be null.
 */
using FluentValidation.Results;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class EnableTaskFeatureCommand
    {
        public string[] BoradMembers { get; set; }
    }

    public class EnableTaskFeatureCommandResponse
    {
        public bool Success { get; set; }
        public string[] Errors { get; set; }
    }
    public class UserRole
    {
        public string ItemId { get; set; }
        public string[] Roles { get; set; }
    }
    public class GetBoardMembersCommand
    {
        public string[] BoardIds { get; set; }
    }

}
