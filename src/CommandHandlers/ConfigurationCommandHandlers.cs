/*
 * Reads, lists, deletes and updates UILM config records through IUILMRepository, one command
 * handler per operation. Each handler first logs its class and method name, the local time and the
 * whole command as JSON, then calls the repository. Delete loads the config, compares its
 * OrganizationId with the caller's security context, and deletes only if they match. Update runs
 * UpdateUILMConfigValidator and returns the error messages without touching the repository when
 * validation fails. The handlers share no state beyond the services injected into each one.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Adhoc;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetUILMConfigCommandHandler : ICommandHandler<GetUILMConfigCommand, GetUILMConfigResponse>
    {
        private readonly ILogger<GetUILMConfigCommandHandler> _logger;
        private readonly IUILMRepository _uILMRepository;

        public GetUILMConfigCommandHandler(ILogger<GetUILMConfigCommandHandler> logger
            , IUILMRepository uILMRepository)
        {
            _logger = logger;
            _uILMRepository = uILMRepository;
        }

        public async Task<GetUILMConfigResponse?> HandleAsync(GetUILMConfigCommand command)
        {
            // The command is logged before any work, so the call is traced even if the repository
            // later throws.
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var config = await _uILMRepository.GetArcUILMConfig(command.ItemId);

            // A response is returned even when the repository finds nothing, so ArcUILMConfig can
            // be null and callers must check it rather than expect an error.
            return new GetUILMConfigResponse
            {
                ArcUILMConfig = config
            };
        }
    }

    public class GetUILMConfigsCommandHandler : ICommandHandler<GetUILMConfigsCommand, GetUILMConfigsResponse>
    {
        private readonly ILogger<GetUILMConfigsCommandHandler> _logger;
        private readonly IUILMRepository _uILMRepository;

        public GetUILMConfigsCommandHandler(ILogger<GetUILMConfigsCommandHandler> logger
            , IUILMRepository repository)
        {
            _logger = logger;
            _uILMRepository = repository;
        }

        public async Task<GetUILMConfigsResponse?> HandleAsync(GetUILMConfigsCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // The whole command is passed on, so any filtering or paging it carries is applied by
            // the repository.
            var configs = await _uILMRepository.GetArcUILMConfigs(command);

            // TotalCount is the size of the list this call got back, with no separate count query:
            // 3 returned configs give TotalCount 3.
            return new GetUILMConfigsResponse 
            {
                ArcUILMConfigs = configs,
                TotalCount = configs.Count
            };
        }
    }

    public class DeleteUILMConfigCommandHandler : ICommandHandler<DeleteUILMConfigCommand, DeleteUILMConfigResponse>
    {
        private readonly ILogger<DeleteUILMConfigCommandHandler> _logger;
        private readonly IUILMRepository _uILMRepository;
        /// <summary>
        /// Supplies the caller's OrganizationId for the ownership check in HandleAsync.
        /// </summary>
        private readonly ISecurityContextProvider _securityContextProvider;

        public DeleteUILMConfigCommandHandler(ILogger<DeleteUILMConfigCommandHandler> logger
            , IUILMRepository uILMRepository,
            ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _uILMRepository = uILMRepository;
            _securityContextProvider = securityContextProvider;
        }

        public async Task<DeleteUILMConfigResponse?> HandleAsync(DeleteUILMConfigCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // The config is loaded before deleting because the ownership check needs its
            // OrganizationId; deleting by ItemId alone would bypass that check.
            var arcUILMConfig = await _uILMRepository.GetArcUILMConfig(command.ItemId);
            // A missing config ends the call with a failure status and one error message, and no
            // delete is attempted.
            if (arcUILMConfig == null)
            {
                return new DeleteUILMConfigResponse
                {
                    ExecutionStatus = false,
                    Errors = new List<string> { "Config is not found" }
                };
            }

            var contextOrgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            // For example, a config owned by organization A and a caller whose context says B get
            // a refusal here, and the record stays.
            if (arcUILMConfig.OrganizationId != contextOrgId)
            {
                return new DeleteUILMConfigResponse
                {
                    ExecutionStatus = false,
                    Errors = new List<string> { "Your are not allowed to delete the config" }
                };
            }

            // Reached only after both checks pass; ExecutionStatus mirrors the repository's
            // boolean and Errors is left unset.
            var result = await _uILMRepository.DeleteUILMConfig(command.ItemId);

            return new DeleteUILMConfigResponse
            {
                ExecutionStatus = result,
            };
        }
    }

    public class UpdateUILMConfigCommandHandler : ICommandHandler<UpdateUILMConfigCommand, UpdateUILMConfigResponse>
    {
        private readonly ILogger<UpdateUILMConfigCommandHandler> _logger;
        private readonly UpdateUILMConfigValidator _validator;
        private readonly IUILMRepository _uILMRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public UpdateUILMConfigCommandHandler(ILogger<UpdateUILMConfigCommandHandler> logger
            , UpdateUILMConfigValidator validator
            , IUILMRepository uILMRepository
            , ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _validator = validator;
            _uILMRepository = uILMRepository;
            _securityContextProvider = securityContextProvider;
        }

        public async Task<UpdateUILMConfigResponse?> HandleAsync(UpdateUILMConfigCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // Validation runs before the repository is touched, so an invalid command never
            // changes stored data.
            ValidationResult validations = await _validator.ValidateAsync(command);

            if (validations.IsValid == false)
            {
                // ExecutionStatus is always false on this path, and each validation failure
                // contributes its ErrorMessage in the order the validator reported it.
                return new UpdateUILMConfigResponse
                {
                    ExecutionStatus = validations.IsValid,
                    Errors = validations.Errors.Select(x => x.ErrorMessage).ToList()
                };
            }

            // The full command goes to the repository, which decides which fields are written.
            bool result = await _uILMRepository.UpdateUILMConfig(command);

            return new UpdateUILMConfigResponse
            {
                ExecutionStatus = result
            };
        }
    }
}
