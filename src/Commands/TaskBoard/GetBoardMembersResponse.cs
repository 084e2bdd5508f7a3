using DalsalixBlocks.Entities.Series.Two.BaseEntity;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class GetBoardMembersResponse
    {
        public bool Success { get; set; }
        public string[] Errors { get; set; }
        public IEnumerable<TaskMember> TaskMembers { get; set; }
    }

    /// <summary>
    /// A board member as shown on the board; UserId is the id of the member's user.
    /// </summary>
    public class TaskMember
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public BaseImage ProfileImage { get; set; }
    }
}
