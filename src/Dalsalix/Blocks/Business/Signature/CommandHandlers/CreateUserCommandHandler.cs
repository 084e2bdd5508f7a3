/*
 * Creates or updates a platform user for the caller's organization. HandleAsync validates the
 * command, requires an organization id from the security context, lowercases the email and asks
 * the repository whether a user with it exists. A new user is posted to the user access management
 * service with a token built from the caller's own context plus a global admin role. On a clean
 * response the repository records role maps, the person's organization and role tags, a lead is
 * added and a role-map command is queued. An existing user is sent through an UpdateUserCommand
 * instead.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using System.Text.Json;

using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Ecap.Campaign.Service.Entity.Commands;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcLead;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Services;
using DalsalixBlocks.Uam.Commands;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json.Serialization;
#endregion
namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{    
    public class CreateUserCommandHandler : ICommandHandler<CreateUserCommand, CommandResponse>
    {
        private readonly CommandHandler _commandHandler;
        private readonly ILogger<CreateUserCommandHandler> _logger;
        private readonly HttpHelperService _httpHelperService;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IRequestRepository _requestRepository;
        private readonly IServiceClient _serviceClient;
        private readonly LeadHelperService _leadHelperService;
        private readonly IConfiguration _configuration;
        private readonly IValidationHelper _validationHelper;

        public CreateUserCommandHandler(IServiceClient serviceClient,CommandHandler commandHandler,IRequestRepository requestRepository,
            ILogger<CreateUserCommandHandler> logger, HttpHelperService httpHelperService, ISecurityContextProvider securityContextProvider,
            AccessTokenProvider accessTokenProvider,IConfiguration configuration,LeadHelperService leadHelperService,
            IValidationHelper validationHelper)
        {
            _validationHelper = validationHelper;
            _commandHandler = commandHandler;
            _requestRepository = requestRepository;
            _logger = logger;
            _httpHelperService = httpHelperService;
            _securityContextProvider = securityContextProvider;
            _accessTokenProvider = accessTokenProvider;
            _serviceClient = serviceClient;
            _leadHelperService = leadHelperService;
            _configuration = configuration;
        }

        public CommandResponse Handle(CreateUserCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<CommandResponse> HandleAsync(CreateUserCommand command)
        {
            // Validation errors go back inside the response before the security context or any
            // repository is touched.
            var validationResult = await _validationHelper.Validate(command);
            if (!validationResult.IsValid)
                return new CommandResponse(validationResult);
            // The organization comes from the caller's security context, not from the command; an
            // empty or whitespace id stops creation with a single validation failure.
            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            if (string.IsNullOrWhiteSpace(organizationId))
            {
                return new CommandResponse(new ValidationResult(new[]
                {
                    new ValidationFailure("Organization Id",
                        "Without organizationId you are not allowed to create user.")
                }));
            }
            command.Email = command?.Email?.ToLower();
            command.UserName = command.Email;
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // A null or empty result from the existence check means no user has this email; any
            // other value sends control to the update branch below.
            if (string.IsNullOrEmpty(await _requestRepository.CheckIfTheUserExist(command.Email)))
            {
                Dictionary<string, object> personInfo = command.PersonInfo;
                Dictionary<string, object> convertedInfo = new Dictionary<string, object>();
                // Each PersonInfo value must be a System.Text.Json JsonElement, because the cast
                // below throws otherwise; GetValue rebuilds each one as a string, number, boolean,
                // null or nested dictionary before the command is sent on.
                foreach (var info in personInfo)
                {
                    var value = GetValue((System.Text.Json.JsonElement)info.Value);
                    convertedInfo.Add(info.Key, value);
                }

                command.PersonInfo = convertedInfo;
                // The endpoint joins two configuration values with a fixed path, so a base B and a
                // version V give B/V/UserAccessManagement/SecurityCommand/CreateUser.
                var url = _configuration["Microservice_Base_Url"] + "/" + _configuration["UserAccessManagementServiceBaseUri_Version"] + "/UserAccessManagement/SecurityCommand/CreateUser";
                var getResult = await _httpHelperService.MakeHttpRequest<CommandResponse>(command,
                    await GetTheAccessTokenOfAdmin(), url);
                _logger.LogInformation("Create new user by admin -- result -- " + JsonConvert.SerializeObject(getResult));
                // Success needs all four conditions: a deserialized response, a valid Errors
                // result, no error messages and an HttpStatusCode of 0. Anything else falls
                // through to the generic "User creation failed" result.
                if (getResult.Item1 != null && getResult.Item1.Errors.IsValid &&
                    !getResult.Item1.ErrorMessages.Any() &&
                    getResult.Item1.HttpStatusCode == 0)
                {
                    // These repository writes run only after the remote user exists, and in this
                    // order. Each is keyed by the command's ItemId or UserName together with the
                    // caller's organization.
                    await _requestRepository.GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(command.ItemId,
                        organizationId);
                    await _requestRepository.PutOrganizationInPerson(command.UserName, organizationId, GetTheRole(command));
                    await _requestRepository.PutOrganizationTagsInUserRoleMap(command.ItemId, organizationId,
                        command.Roles);
                   // The lead gets a fresh id of its own and links back to the new user through
                   // ProposedUserId.
                   _leadHelperService.AddLeadThroughLeadService(new( ){
                             ItemId = Guid.NewGuid().ToString(),
                              ProposedUserId = command.ItemId,
                               Salutation = command.Salutation,
                               Email = command.Email,
                               FirstName = command.FirstName,
                               LastName = command.LastName,
                               MetaTags = new List<string>(){ "DALSALIX User" },
                                JoinedFrom = "PORTAL_USER",
                                 ContactSource = EventSources.ArcUser
                     });
                   // The queued role-map command records who made the change, read again from the
                   // current security context.
                   _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand()
                   {
                       Email = command.Email,
                       FromClassName = nameof(CreateUserCommandHandler),
                       SendDateTime = DateTime.Now,
                       ServiceName = "SignatureBusiness",
                       OrganizationId = organizationId,
                       ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                       ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email
                       
                   });
                   
                    // A default CommandResponse signals success to the caller.
                    return new ();
                }

                return new CommandResponse(new ValidationResult(new[]
                    { new ValidationFailure("Success", "User creation failed") }));
            }
            else
            {
                // For an existing email, the create command becomes an UpdateUserCommand with the
                // same ItemId, email and roles. It is submitted through the framework command
                // handler, and that handler's response is returned directly.
                return await _commandHandler.SubmitAsync<UpdateUserCommand, CommandResponse>(new UpdateUserCommand
                {
                    UserId = command.ItemId,
                    Email = command.UserName,
                    Roles = command.Roles
                });
            }
        }
        
        /// <summary>
        /// Converts a JsonElement recursively. Objects become Dictionary&lt;string, object&gt; with
        /// converted values, and strings, booleans and null map to their CLR forms. Kinds with no
        /// case of their own, such as arrays, reach the default and yield null.
        /// </summary>
        public static object GetValue(JsonElement jsonElement)
        {
            var valueKind = jsonElement.ValueKind;
            switch (valueKind)
            {
                case JsonValueKind.False:
                    return  false;
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.Number:
                    // TryGetDouble succeeds for ordinary JSON numbers, so integers also come back
                    // as double, e.g. 42 becomes 42.0; GetInt64 is reached only when the double
                    // read fails.
                    if (jsonElement.TryGetDouble(out var dValue))
                    {
                        return dValue;
                    }
                    else
                    {
                        var longValue = jsonElement.GetInt64();
                        return longValue;
                    }
                case JsonValueKind.Object:
                    return jsonElement.EnumerateObject().ToDictionary(p => p.Name, p => GetValue(p.Value));
                case JsonValueKind.String:
                    return jsonElement.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.Undefined:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns "companyadmin" when the command's Roles contain that exact value and
        /// "companyuser" otherwise, including when Roles is empty.
        /// </summary>
        private string GetTheRole(CreateUserCommand command)
        {
            if (command.Roles.Contains("companyadmin")) return "companyadmin";
            return "companyuser";
        }

        /// <summary>
        /// Builds a token identity from the current caller's security context, with "globaladmin"
        /// appended to its roles and a one-day life span, then has the token provider issue it. The
        /// resulting token authorizes the create-user request.
        /// </summary>
        private async Task<string> GetTheAccessTokenOfAdmin()
        {
            var adminUserSecurityContext = _securityContextProvider.GetSecurityContext();
            var adminUser = new TokenInfo
            {
                AccessToken = string.Empty,
                DisplayName = adminUserSecurityContext.DisplayName,
                Email = adminUserSecurityContext.Email,
                Language = adminUserSecurityContext.Language,
                LifeSpan = TimeSpan.FromDays(1),
                Origin = adminUserSecurityContext.RequestOrigin,
                PhoneNumber = adminUserSecurityContext.PhoneNumber,
                Roles = adminUserSecurityContext.Roles.Concat(new[]
                {
                    "globaladmin"
                }),
                SiteId = adminUserSecurityContext.SiteId,
                SiteName = adminUserSecurityContext.SiteName,
                TenantId = adminUserSecurityContext.TenantId,
                UserId = adminUserSecurityContext.UserId,
                UserName = adminUserSecurityContext.UserName
            };

            return await _accessTokenProvider.CreateForUserAsync(adminUser);
        }
    }
}
