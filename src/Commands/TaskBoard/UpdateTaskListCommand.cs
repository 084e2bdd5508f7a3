namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    /// <summary>
    /// Renames list ItemId of board BoardId and moves it to position Serial, counted from 1.
    /// </summary>
    public class UpdateTaskListCommand
    {
        public string BoardId { get; set; }
        public string ItemId { get; set; }
        public string Name { get; set; }
        public int Serial { get; set; }
    }

    public class UpdateTaskListResponse
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; }
    }

    /// <summary>
    /// Mails the task's new assignees and the ones removed since the last mail.
    /// </summary>
    public class SendEamilToMembersCommand
    {
        public string TaskId { get; set; }
    }

    public class GetTaskEmailTemplateCommand
    {
        public string Name { get; set; }
        public string OrganizationId { get; set; }
    }
}
