using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

/// <summary>
/// Makes sure the email has both a lead and a person, creating or updating each one, and returns
/// the person id.
/// </summary>
public class SetSignatoriesCommandHandler : ICommandHandler<SetSignatoriesCommand, SetSignatoriesRespose>
{
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IESingatureRepository _eSingatureRepository;
    private readonly ILogger<SetSignatoriesCommandHandler> _logger;
    private readonly IServiceClient _serviceClient;
    private readonly LeadHelperService _leadHelperService;

    public SetSignatoriesCommandHandler(ISecurityContextProvider securityContextProvider,  IServiceClient serviceClient, IESingatureRepository eSingatureRepository
        , ILogger<SetSignatoriesCommandHandler> logger, LeadHelperService leadHelperService)
    {
        _eSingatureRepository = eSingatureRepository;
        _logger = logger;
        _serviceClient = serviceClient;
        _securityContextProvider = securityContextProvider;
        _leadHelperService = leadHelperService;
    }
    public SetSignatoriesRespose Handle(SetSignatoriesCommand command)
    {
        throw new NotImplementedException();
    }
    public async Task<SetSignatoriesRespose> HandleAsync(SetSignatoriesCommand command)
    {
        command.Email = command.Email.ToLower();
        // A new lead and a new person created in the same call share this proposed user id.
        string proposedUserId = Guid.NewGuid().ToString();
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {Newtonsoft.Json.JsonConvert.SerializeObject(command)}");

        var person = await _eSingatureRepository.GetPersonByEmail(command.Email);
        var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

        var organization = await _eSingatureRepository.GetOrganization(organizationId);

        var lead = await _eSingatureRepository.GetLeadByEmail(command.Email, organizationId);

        string personId = person == null ? String.Empty : person.ItemId;
        string leadId = lead == null ? String.Empty : lead.ItemId;
        string language = ResolveLanguageSettings(command, organization);


        string tempPhone;

        // A phone containing "*" is blanked only for the lead edit. It is restored before the
        // person steps below.
        if (!string.IsNullOrEmpty(leadId))
        {
            tempPhone = command.Phone;
            if (command.Phone.Contains("*"))
            {
                command.Phone = string.Empty;
            }
            await EditLead(command, lead);

            command.Phone = tempPhone;
        }
        else
        {
            leadId = Guid.NewGuid().ToString();
            // The lead id is generated locally, and AddLead is called without awaiting.
            AddLead(command, leadId, proposedUserId, new string[] { "DALSALIX User" });

        }

        // For an existing person, the stored names replace the command's names, and a stored phone
        // replaces the given one for the edit. The phone is restored afterwards, but the names are
        // not.
        if (!string.IsNullOrEmpty(personId))
        {
            command.FirstName = person.FirstName;
            command.LastName = person.LastName;

            tempPhone = command.Phone;
            if (!string.IsNullOrEmpty(person.PhoneNumber))
            {
                command.Phone = person.PhoneNumber;
            }
            await EditPerson(command, personId);
            await _eSingatureRepository.UpdateSignetories(personId);
            command.Phone = tempPhone;
        }
        else
        {
            personId = Guid.NewGuid().ToString();
            await AddPerson(command, language, personId, proposedUserId);
        }

        // The queued command carries the lowercased email and the caller's organization and
        // identity. The return value of SendToQueue is ignored.
        _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand()
        {
            Email = command.Email,
            FromClassName = "SetSignatoriesCommandHandler",
            SendDateTime = DateTime.Now,
            ServiceName = "SignatureBusiness",
            OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
            ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
            ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email
        });

        return new SetSignatoriesRespose { PersonId = personId };
    }

    /// <summary>
    /// The command's language wins, then the organization's, then "en-US". An empty command
    /// language is returned as is.
    /// </summary>
    private static string ResolveLanguageSettings(SetSignatoriesCommand command, ArcCompany? organization)
    {
        if (command.Language != null)
        {
            return command.Language;
        }
        else if (organization != null)
        {
            return organization.Language;
        }
        else
        {
            return "en-US";
        }
    }

    private string AddLead(SetSignatoriesCommand command, string leadId, string proposedUserId, string[] metaTags)
    {
        var addLeadCommand = new AddContactCommand
        {
            ItemId = leadId,
            ProposedUserId = proposedUserId,
            Salutation = String.Empty,
            Email = command.Email,
            Phone = command.Phone,
            FirstName = command.FirstName,
            LastName = command.LastName,
            MetaTags = metaTags != null ? new List<string>(metaTags) : null,
            JoinedFrom = "ESIGNATURE_SIGNATORY",
            ContactSource = EventSources.ArcEsig
        };

        _leadHelperService.AddLeadThroughLeadService(addLeadCommand);
        return leadId;
    }

    private async Task<string> EditLead(SetSignatoriesCommand command, ArcLead lead)
    {
        await _leadHelperService.EditLeadThroughLeadService(lead, command.Phone, command.FirstName, command.LastName, EventSources.ArcEsig);

        return lead.ItemId ?? String.Empty;
    }

    private async Task<string> AddPerson(SetSignatoriesCommand command, string language, string personId, string proposedUserId)
    {
        return await _eSingatureRepository.AddPersonForEsignature(command.Email, command.Phone, command.FirstName, command.LastName, language, personId, proposedUserId);
    }


    private async Task<string> EditPerson(SetSignatoriesCommand command, string personId)
    {
        return await _eSingatureRepository.EditPerson(command.Phone, command.FirstName, command.LastName, personId);
    }

}
