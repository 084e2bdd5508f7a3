/*
 * Stores a UILM configuration. The command is logged by item and organization and then checked by
 * its FluentValidation validator. A failed check returns the messages without touching the
 * repository. Otherwise the command's fields are copied into a new ArcUILMConfig, both dates are
 * stamped from the local clock, and the creator is set to the user id from the security context.
 * The repository's boolean result becomes the response's execution status.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class CreateUILMConfigCommandHandler : ICommandHandler<CreateUILMConfigCommand, CreateUILMConfigResponse>
    {
        private readonly ILogger<CreateUILMConfigCommandHandler> _logger;
        private readonly CreateUILMConfigCommandValidator _validator;
        private readonly IUILMRepository _uILMRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public CreateUILMConfigCommandHandler(ILogger<CreateUILMConfigCommandHandler> logger, CreateUILMConfigCommandValidator validator, IUILMRepository uILMRepository, ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _validator = validator;
            _uILMRepository = uILMRepository;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Only the asynchronous path is implemented, so a caller using this synchronous entry gets
        /// NotSupportedException; dispatch must go through HandleAsync.
        /// </summary>
        public CreateUILMConfigResponse Handle(CreateUILMConfigCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<CreateUILMConfigResponse> HandleAsync(CreateUILMConfigCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For ItemId - {command.ItemId} - OrganizationId - {command.OrganizationId}");

            // Awaiting ValidateAsync lets any asynchronous rules in the validator run;
            // FluentValidation's synchronous Validate throws when such rules exist.
            var validator = await _validator.ValidateAsync(command);

            if (!validator.IsValid)
            {
                // In this branch IsValid is false, so ExecutionStatus is false. Errors holds only
                // the text of each failure, so two failed rules give a two-item list of messages.
                return new CreateUILMConfigResponse()
                {
                    ExecutionStatus = validator.IsValid,
                    Errors = validator.Errors.Select(x => x.ErrorMessage).ToList()
                };

            }

            // CreateDate and lastUpdatedDate come from two separate DateTime.Now reads, so they
            // can differ by a few ticks. Both are local time, not UTC.
            var config = new ArcUILMConfig()
            {
                ItemId = command.ItemId,
                TokenUrl = command.TokenUrl,
                SiteName = command.SiteName,
                Name = command.Name,
                LogoId = command.LogoId,
                LogoUrl = command.LogoUrl,
                ClientId = command.ClientId,
                ClientSecret = command.ClientSecret,
                OrganizationId = command.OrganizationId,
                Webhook = command.Webhook,
                CreateDate = DateTime.Now,
                lastUpdatedDate = DateTime.Now,
                CreatedBy = _securityContextProvider.GetSecurityContext().UserId
            };

            // The repository's boolean goes straight into the execution status. Errors is left
            // unset on this path, so a false result carries no message.
            var execuetionResult = await _uILMRepository.CreateUILMConfig(config);


            return new CreateUILMConfigResponse()
            {
                ExecutionStatus = execuetionResult
            };

        }
    }
}
