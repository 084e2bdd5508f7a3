namespace Dalsalix.Blocks.Business.Signature.Services.Queries.TaskBoard;

/// <summary>
/// A scheduled task as returned by ITaskBoardService.GetScheduledTasks.
/// </summary>
public class Task
{
}
