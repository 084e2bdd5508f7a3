/*
 * Renames a list on a task board and, when its position changes, moves it and renumbers every
 * list. HandleAsync validates the command, loads the board config, checks the requested serial and
 * that the list exists, then edits BoardList in place and saves the whole config. Serials are
 * 1-based, and after a move they run from 1 with no gaps.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.TaskBoard
{
    public class UpdateTaskListCommandHandler : ICommandHandler<UpdateTaskListCommand, UpdateTaskListResponse>
    {
        private readonly ILogger<UpdateTaskListCommandHandler> _logger;
        private readonly UpdateTaskListValidator _validator;
        private readonly ITaskBoardRepository _repository;
        public UpdateTaskListCommandHandler(
            ILogger<UpdateTaskListCommandHandler> logger,
            UpdateTaskListValidator validator,
            ITaskBoardRepository repository)
        {
            _logger = logger;
            _validator = validator;
            _repository = repository;
        }

        public UpdateTaskListResponse Handle(UpdateTaskListCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<UpdateTaskListResponse> HandleAsync(UpdateTaskListCommand command)
        {
            _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " " +
        $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            #region Validation
            // Validator failures return all error messages and skip every repository call.
            var result = await _validator.ValidateAsync(command);
            if (!result.IsValid)
            {
                return new UpdateTaskListResponse
                {
                    Success = result.IsValid,
                    Errors = result.Errors.Select(x => x.ErrorMessage).ToList()
                };
            }

            var config = await _repository.GetTaskConfig(command.BoardId);
            if (config == null)
            {
                return new UpdateTaskListResponse
                {
                    Success = false,
                    Errors = new List<string> { "Config not found" }
                };
            }

            // A serial equal to the count is allowed and means the last position; this check
            // bounds only the upper end.
            if (command.Serial > config.BoardList.Count)
            {
                return new UpdateTaskListResponse
                {
                    Success = false,
                    Errors = new List<string> { "Serial should not be greater than the board list count" }
                };
            }

            var list = config.BoardList.FindIndex(x => x.ItemId == command.ItemId);
            if (list == -1)
            {
                return new UpdateTaskListResponse
                {
                    Success = false,
                    Errors = new List<string> { "List not found" }
                };
            }
            #endregion

            // Name and LastUpdateDate change on the stored item even when its position stays the
            // same.
            var item = config.BoardList[list];
            item.LastUpdateDate = DateTime.Now;
            item.Name = command.Name;
            // Only a changed Serial moves and renumbers lists; otherwise the other lists are left
            // untouched.
            if (item.Serial != command.Serial)
            {
                config.BoardList.RemoveAt(list);
                // Serial - 1 is a 0-based index applied after removal: moving A from serial 1 to 3
                // in [A,B,C,D] removes index 0, inserts at index 2 and gives [B,C,A,D].
                config.BoardList.Insert(command.Serial - 1, item);

                // Renumbering assigns 1..n in list order so serials stay contiguous, and it stamps
                // every list as updated.
                var serial = 1;
                foreach (var data in config.BoardList)
                {
                    data.Serial = serial;
                    data.LastUpdateDate = DateTime.Now;
                    serial++;
                }
            }

            // The response mirrors the save result; a failed save gives Success false with no
            // error message.
            var resultTwo = await _repository.UpdateTaskConfig(config);

            return new UpdateTaskListResponse { Success = resultTwo };

        }
    }
}
