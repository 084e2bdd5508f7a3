/*
 * Validates a delete command, then asks the request repository to delete the leads it lists,
 * logging the incoming command first. The synchronous Handle method blocks on HandleAsync, so both
 * entry points share the same validation and delete steps.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

using System;

using System.Reflection;

using System.Threading.Tasks;
namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class DeleteContactsCommandHandler : ICommandHandler<DeleteContactsCommand, bool>
    {
        private readonly ILogger<DeleteContactsCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly DeleteAndUndoDeleteContactsCommandValidator _deleteAndUndoDeleteContactsCommandValidator;

        public DeleteContactsCommandHandler(ILogger<DeleteContactsCommandHandler> logger, IRequestRepository requestRepository, DeleteAndUndoDeleteContactsCommandValidator deleteAndUndoDeleteCommandValidator)
        {
            _logger = logger;
            _requestRepository = requestRepository;
            _deleteAndUndoDeleteContactsCommandValidator = deleteAndUndoDeleteCommandValidator;
        }

        /// <summary>
        /// Blocks the caller until HandleAsync completes and returns its result.
        /// </summary>
        public bool Handle(DeleteContactsCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<bool> HandleAsync(DeleteContactsCommand command)
        {
            // Serializes the whole command to JSON, so every field it carries, including the lead
            // ids, is written to the log.
            _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var commandResult = _deleteAndUndoDeleteContactsCommandValidator.Validate(command);

            // The && short-circuits: an invalid command returns false without calling the
            // repository. Otherwise the result is whatever DeleteTheLeads reports.
            return commandResult.IsValid && await _requestRepository.DeleteTheLeads(command.LeadIds);
        }
    }
}
