/*
 * Sends share notification emails when buying centers or leads are shared with other
 * organizations. HandleAsync looks up a role fragment and a URL fragment for the entity in two
 * maps, then loads the sender's organization and the shared entity documents. For every document
 * and every target organization, it gathers recipients from two sources: users who created persons
 * matching the shared roles, and explicitly listed user IDs. Both sets keep only users holding the
 * entity role scoped to that organization. They are then merged, stripped of the sender and passed
 * to SendMail, which sends one templated email per recipient.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Arc.Entities.ArcShareService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

public class SendShareEntityEmailCommandHandler : ICommandHandler<SendShareEntityEmailCommand, bool>
{
    private readonly ILogger<SendShareEntityEmailCommandHandler> _logger;
    private readonly IArcBusinessRepository _arcBusinessRepository;
    private readonly IEmailService _emailService;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Maps an entity name to the role prefix a recipient needs; the full required role is this
    /// prefix, an underscore and the target organization ID.
    /// </summary>
    public Dictionary<string, string> EntityToRoleMap = new Dictionary<string, string>
    {
        { "ArcBuyingCenter", "buyingcenter" },
        { "ArcLead", "lead" }
    };

    /// <summary>
    /// Maps an entity name to the URL segment placed in the email data as entityUrl.
    /// </summary>
    public Dictionary<string, string> EntityToUrl = new Dictionary<string, string>
    {
        { "ArcBuyingCenter", "buying-center" },
        { "ArcLead", "contact" }
    };

    public SendShareEntityEmailCommandHandler(ILogger<SendShareEntityEmailCommandHandler> logger,
        IArcBusinessRepository arcBusinessRepository,
        IEmailService emailService,
        AccessTokenProvider accessTokenProvider,
        ISecurityContextProvider securityContextProvider,
        IConfiguration configuration)
    {
        _logger = logger;
        _arcBusinessRepository = arcBusinessRepository;
        _emailService = emailService;
        _accessTokenProvider = accessTokenProvider;
        _securityContextProvider = securityContextProvider;
        _configuration = configuration;
    }

    public bool Handle(SendShareEntityEmailCommand command)
    {
        throw new NotSupportedException();
    }

    public async Task<bool> HandleAsync(SendShareEntityEmailCommand command)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)}");

        // A blank or missing language falls back to en-US, which sets both the share-type label
        // and the template language.
        command.Language = string.IsNullOrWhiteSpace(command.Language) ? "en-US" : command.Language;

        string entityIdProperty = "_id";
        string baseUrl = _configuration["ARC_Base_Url"];

        var securityContext = _securityContextProvider.GetSecurityContext();
        this.EntityToRoleMap.TryGetValue(command.EntityShareCommand.EntityName, out var entityRole);

        // Unknown entity names leave the role and URL empty instead of failing; the required role
        // then reduces to an underscore plus the organization ID, e.g. "_org1".
        if (entityRole == null)
        {
            entityRole = string.Empty;
        }

        this.EntityToUrl.TryGetValue(command.EntityShareCommand.EntityName, out var entityUrl);

        if (entityUrl == null)
        {
            entityUrl = string.Empty;
        }

        string templateName = "Share_Email_Template";

        string entity = GetEntity(command.EntityShareCommand.EntityName);

        // The organization is looked up by the caller's OrganizationId, and only its Name is used,
        // as the organizationName subject value.
        var orgnization = await GetOrganization(securityContext.OrganizationId);

        var entities = await _arcBusinessRepository.GetEntitiesByIds(
            command.EntityShareCommand.ItemIds, command.EntityShareCommand.EntityName);

        foreach (var document in entities)
        {
            string name = GetName(document);

            // GetValue throws if _id is absent and AsString throws if it is not stored as a
            // string, so entity IDs must be string values.
            string entityId = document.GetValue(entityIdProperty).AsString;

            foreach (var organizationDetail in command.EntityShareCommand.OrganizationShareDetails)
            {
                // Computed per organization because edit permission can differ between
                // organizations receiving the same entity.
                var shareType = GetShareType(organizationDetail.AllowEditPermission, command.Language);

                var users = await GetSatisfiedUsers(command.EntityShareCommand.EntityName, entityRole, organizationDetail, securityContext);

                var specificUsers = await GetSatisfiedSpecificUsers(entityRole, organizationDetail);

                // Role-based and explicit recipients are combined with Union, and any recipient
                // whose ItemId equals the caller's UserId is dropped, so the sender never mails
                // themselves.
                users = users.Union(specificUsers).Where(x => x.ItemId != securityContext.UserId).ToList();

                _logger.LogInformation($"Total {users.Count} users found. Sending them share email now for Entity - {command.EntityShareCommand.EntityName} with ID - {entityId}");

                await SendMail(users, entityId, name, shareType, command.Language,
                    templateName, baseUrl, securityContext, entity, orgnization.Name, entityUrl);
            }
        }

        return true;
    }

    private async Task<ArcCompany> GetOrganization(string itemId)
    {
        return await _arcBusinessRepository.GetArcCompanyForLead(itemId);
    }

    /// <summary>
    /// Returns no users when the share names no roles or no persons match. Otherwise it collects
    /// the CreatedBy user of each matching person and keeps those holding the scoped role, e.g.
    /// "lead_org1" when an ArcLead is shared with org1.
    /// </summary>
    private async Task<List<User>> GetSatisfiedUsers(string entityName, string entityRole, OrganizationShareDetails organizationShareDetails, SecurityContext securityContext)
    {
        if (organizationShareDetails.Roles == null || !organizationShareDetails.Roles.Any())
        {
            return new List<User>();
        }

        var persons = await _arcBusinessRepository.GetPersonsByOrganizationIdAndRoles(organizationShareDetails.OrganizationId, organizationShareDetails.Roles);

        if (persons == null || !persons.Any())
        {
            return new List<User>();
        }

        var usersIds = persons.Select(x => x.CreatedBy).ToList();

        var users = await _arcBusinessRepository.GetUsersByIds(usersIds);

        return (users.Where(x => x.Roles.Contains(entityRole + $"_{organizationShareDetails.OrganizationId}"))).ToList();
    }

    /// <summary>
    /// Explicit user IDs go through the same scoped-role filter, so a listed user without the role
    /// for that organization gets no email.
    /// </summary>
    private async Task<List<User>> GetSatisfiedSpecificUsers(string entityRole, OrganizationShareDetails organizationShareDetails)
    {
        if (organizationShareDetails.UserIds == null || !organizationShareDetails.UserIds.Any())
        {
            return new List<User>();
        }

        var specifiedUsers = await _arcBusinessRepository.GetUsersByIds(organizationShareDetails.UserIds);

        return (specifiedUsers.Where(x => x.Roles.Contains(entityRole + $"_{organizationShareDetails.OrganizationId}"))).ToList();
    }

    private async Task SendMail(List<User> users, string entityId, string name, string shareType, string language,
    string templateName, string baseUrl, SecurityContext securityContext, string entity, string orgName, string entityUrl)
    {
        // Each SendMail call derives one token from the caller's bearer token and reuses it for
        // every recipient in the batch.
        var accessToken = await _accessTokenProvider.CreateFromAccessTokenAsync(securityContext.OauthBearerToken);

        foreach (var user in users)
        {
            var emailPayload = new EmailPayload
            {
                To = user.Email,
                DataContext = new Dictionary<string, string>
                {
                     { "userName", user.DisplayName },
                     { "senderName", securityContext.DisplayName },
                     { "entityName", name },
                     { "userRole", shareType },
                     { "baseUrl", baseUrl },
                     { "entityId", entityId },
                     { "entity", entity },
                     { "entityUrl", entityUrl }
                },
                Language = language,
                TemplateName = templateName,
                Subject = new Dictionary<string, string>
                {
                    { "organizationName", orgName },
                    { "userRole", shareType },
                    { "entityName", name },
                    { "entity", entity }
                },
            };

            var result = await _emailService.SendAsync(emailPayload, accessToken);

            // A failed send is logged and the loop continues, so one failing address does not stop
            // mail to the remaining users.
            if (!result)
            {
                _logger.LogError("SendEmail", "Error in sending email to: " + user.Email);
            }
        }
    }

    /// <summary>
    /// de-DE yields German labels; every other language, including en-US, yields Edit or View.
    /// </summary>
    public string GetShareType(bool allowEditPermission, string language)
    {
        var shareType = language switch
        {
            "de-DE" => allowEditPermission ? "Bearbeiten" : "Ansehen",
            "en-US" => allowEditPermission ? "Edit" : "View",
            _ => allowEditPermission ? "Edit" : "View"
        };

        return shareType;
    }

    /// <summary>
    /// Prefers the Name field and falls back to FullName when Name is missing or BSON null; returns
    /// an empty string when neither is usable. AsString throws if the chosen field is not a string.
    /// </summary>
    public string GetName(BsonDocument document)
    {
        document.TryGetValue("Name", out var value);

        if (value == null || value.IsBsonNull)
        {
            document.TryGetValue("FullName", out value);
        }

        return value == null || value.IsBsonNull ? string.Empty : value.AsString;
    }

    /// <summary>
    /// Produces the readable entity label used in the email; names other than the two known
    /// entities give an empty string.
    /// </summary>
    private string GetEntity(string entityName)
    {
        var returnValue = string.Empty;

        if (entityName is "ArcBuyingCenter")
        {
            returnValue = "buying center";
        }
        else if (entityName is "ArcLead")
        {
            returnValue = "contact";
        }

        return returnValue;
    }
}
