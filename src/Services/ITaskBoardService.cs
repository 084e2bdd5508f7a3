/*
 * Service contract for the task board: fetch scheduled tasks for a date window with paging, send a
 * notification built from an untyped payload, and read the organization task configuration.
 */
using Microsoft.AspNetCore.Http;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using DalsalixBlocks.Genesis.Framework;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Services
{
    public interface ITaskBoardService
    {
        /// <summary>
        /// The element type is the Task from Queries.TaskBoard, not System.Threading.Tasks.Task,
        /// which is why the name is written in full.
        /// </summary>
        Task<IEnumerable<Dalsalix.Blocks.Business.Signature.Services.Queries.TaskBoard.Task>> GetScheduledTasks(ScheduledPayload command);
        Task SendNotification(object payload);
        Task<ArcTaskConfiguration> GetArcTaskConfigaration();
    }
}
