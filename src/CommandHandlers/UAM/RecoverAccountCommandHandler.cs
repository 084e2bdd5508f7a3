/*
 * Guards an account-recovery request before handing it to the UAM service client. A null command
 * or blank email is rejected, and the repository is then asked whether a user exists for that
 * email. The request is rejected if the returned string is empty. Only a request that passes both
 * checks reaches RecoverAccount, and that client's response is returned unchanged.
 */
using FluentValidation.Results;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;
using DalsalixBlocks.Uam.Driver;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class RecoverAccountCommandHandler : ICommandHandler<RecoverAccountCommand, CommandResponse>
    {
        private readonly IUamServiceClient _uamClient;
        private readonly IRequestRepository _repository;

        public RecoverAccountCommandHandler(IUamServiceClient uamClient, IRequestRepository repository)
        {
            _uamClient = uamClient;
            _repository = repository;
        }

        public CommandResponse Handle(RecoverAccountCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(RecoverAccountCommand command)
        {
            // A null command and an email that is empty or only whitespace both produce the same
            // failure on the Email field.
            if (command == null || string.IsNullOrWhiteSpace(command.Email))
            {
                var invalidOperation = new ValidationFailure("Email", $"Should not be epmty/null");
                return new CommandResponse(new ValidationResult(new[] { invalidOperation }));
            }

            var ifExist = await _repository.CheckIfTheUserExist(command.Email);
            // CheckIfTheUserExist returns a string, and null, empty or whitespace all count as not
            // found.
            if (string.IsNullOrWhiteSpace(ifExist))
            {
                var invalidOperation = new ValidationFailure("Result", $"Couldn't find your VANTORA account");
                return new CommandResponse(new ValidationResult(new[] { invalidOperation }));
            }

            // There is no try/catch, so any exception from the client propagates, wrapped in an
            // AggregateException when called through Handle.
            return await _uamClient.RecoverAccount(command);
        }
    }
}
