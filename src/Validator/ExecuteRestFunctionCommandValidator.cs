/*
 * Validates an ExecuteRestFunctionCommand before a REST function runs. The function id must be
 * present, must exist in the repository, and the current user's roles must be allowed to execute
 * it, checked in that order. A non-blank payload must parse as JSON and is refused when the stored
 * function already defines its own payload. The message correlation id must be non-empty. Each
 * async rule calls the repository on its own, so one validation can query it several times.
 */
using FluentValidation;
using FluentValidation.Validators;
using Newtonsoft.Json.Linq;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.RestIntegration;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class ExecuteRestFunctionCommandValidator : AbstractValidator<ExecuteRestFunctionCommand>
{
    private readonly IFunctionsRepository functionsRepository;
    private readonly ISecurityContextProvider securityContextProvider;

    public ExecuteRestFunctionCommandValidator(IFunctionsRepository restFunctionRepository, ISecurityContextProvider securityContextProvider)
    {
        this.functionsRepository = restFunctionRepository;
        this.securityContextProvider = securityContextProvider;

        // StopOnFirstFailure keeps a blank id away from the repository lookups, and a non-existent
        // id never gets a role check.
        RuleFor(command => command.FunctionId).Cascade(CascadeMode.StopOnFirstFailure).NotNull().NotEmpty().WithMessage("Function id require")
                                              .MustAsync(BeAnExistingFunctionId).WithMessage("Function id does not exist")
                                              .MustAsync(HaveRolesAllowedToExecute).WithMessage("Current user does not have roles allowed to execute the function");
        RuleFor(command => command.Payload).Must(BeValidJsonPayload).WithMessage("Payload is invalid").When(command => !string.IsNullOrWhiteSpace(command.Payload), ApplyConditionTo.AllValidators);
        // This is a separate rule from the function id chain, so it still fetches the function
        // when the id rules have failed.
        RuleFor(command => command.Payload).MustAsync(NotBeAcceptedWhenRestFunctionHasPayloadSpecified).WithMessage("Payload is not acceptable for rest function").When(command => !string.IsNullOrWhiteSpace(command.Payload), ApplyConditionTo.AllValidators);
        RuleFor(command => command.MessageCoRrelationId).NotNull().NotEmpty().WithMessage("Message correlation id require");
    }

    /// <summary>
    /// Passes only when the stored function's own Payload is blank, so a command payload and a
    /// function payload are never both accepted; for example, a stored "" with a command "{}"
    /// passes, while a stored non-blank payload fails.
    /// </summary>
    private async Task<bool> NotBeAcceptedWhenRestFunctionHasPayloadSpecified(ExecuteRestFunctionCommand executeRestFunctionCommand, string payload, CancellationToken cancellationToken)
    {
        RestFunction restFunction = await this.functionsRepository.GetRestFunctionAsync(executeRestFunctionCommand.FunctionId);
        return string.IsNullOrWhiteSpace(restFunction.Payload);
    }

    /// <summary>
    /// Any exception from JToken.Parse counts as invalid, and any JSON token is accepted, so "42"
    /// or "[1]" passes as well as an object.
    /// </summary>
    private bool BeValidJsonPayload(string payload)
    {
        try
        {
            JToken.Parse(payload);
            return true;
        }
        catch
        {
        }

        return false;
    }

    private Task<bool> HaveRolesAllowedToExecute(string functionId, CancellationToken cancellationToken)
    {
        // Roles come from the current security context at validation time, not from the command
        // itself.
        IEnumerable<string> roles = this.securityContextProvider.GetSecurityContext().Roles;
        
        return this.functionsRepository.HaveRolesAllowedToExecuteAsync(functionId, roles);
    }

    private Task<bool> BeAnExistingFunctionId(string functionId, CancellationToken cancellationToken)
    {
        return functionsRepository.FunctionIdExistsAsync(functionId);
    }
}
