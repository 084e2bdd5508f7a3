/*
 * Restores deleted leads after validating the request. HandleAsync logs the command as JSON and
 * runs the shared delete and undo-delete validator. On a failed check it returns false; otherwise
 * it asks the repository to undo the deletion of the command's lead ids and returns the
 * repository's result. Handle blocks on HandleAsync.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using DalsalixBlocks.Genesis.Framework.Infrastructure;

using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class UndoDeleteContactsCommandHandler : ICommandHandler<UndoDeleteContactsCommand, bool>
    {
        private readonly ILogger<UndoDeleteContactsCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly DeleteAndUndoDeleteContactsCommandValidator _deleteAndUndoDeleteContactsCommandValidator;

        public UndoDeleteContactsCommandHandler(ILogger<UndoDeleteContactsCommandHandler> logger, IRequestRepository requestRepository, DeleteAndUndoDeleteContactsCommandValidator deleteAndUndoDeleteContactsCommandValidator)
        {
            _logger = logger;
            _requestRepository = requestRepository;
            _deleteAndUndoDeleteContactsCommandValidator = deleteAndUndoDeleteContactsCommandValidator;
        }

        public bool Handle(UndoDeleteContactsCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<bool> HandleAsync(UndoDeleteContactsCommand command)
        {
            _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} -" +
               $"For Command - {JsonConvert.SerializeObject(command)}");

            // The validator is shared with the delete path, so any rule change there also affects
            // undo.
            var response = _deleteAndUndoDeleteContactsCommandValidator.Validate(command);

            // Validation failures are reduced to a plain false, so callers cannot tell a rejected
            // command from a repository result of false.
            if (!response.IsValid)
            {
                return false;
            }

            return await _requestRepository.UndoDeletedLeads(command.LeadIds);
        }
    }
}
