/*
 * Defines asynchronous access to task configurations, tasks, the persons who created them and the
 * user and person roles and role maps used for tasks. Single items are fetched by item id, and
 * batches are fetched by id arrays.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface ITaskBoardRepository
    {
        Task<ArcTaskConfig> GetTaskConfig(string itemId);
        Task<bool> UpdateTaskConfig(ArcTaskConfig config);
        Task<List<ArcTaskConfig>> GetTaskConfigsByIds(string[] itemIds);
        /// <summary>
        /// Returns platform Person entities, named fully qualified, for an array of ids.
        /// </summary>
        Task<List<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>> GetPersonsByCreatedBy(string[] itemIds);
        Task<ArcTask> GetTask(string itemId);
        Task<bool> UpdateTask(ArcTask task);
        Task<ArcTaskConfiguration> GetArcTaskConfigaration();
        /// <summary>
        /// Takes a ScheduledPayload, written fully qualified, and returns an IEnumerable of tasks.
        /// </summary>
        Task<IEnumerable<ArcTask>> GetTasksWithinDateRange(Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule.ScheduledPayload command);
        Task<bool> UpdateUserRoleForTask(string userId, string[] roles);
        Task<bool> UpdatePersonRoleForTask(string userId, string[] roles);
        /// <summary>
        /// Looks up one UserRoleMap by role name and user id.
        /// </summary>
        Task<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap> GetUserRoleMapForTask(string roleName, string userId);
        Task<bool> UpdateUserRoleMapForTask(string itemId, string[] tags);
        Task<IEnumerable<UserRole>> GetUsersRoles(string[] itemIds);
    }
}
