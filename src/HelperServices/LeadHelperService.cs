/*
 * Turns lead edits into contact commands for a lead service reached through a message queue.
 * EditLeadThroughLeadService copies an ArcLead into an AddContactCommand. It looks up the company
 * name through the repository and flattens the address and nationality lists into ':::'-joined
 * strings with the Prepare helpers. It then passes the command to AddLeadThroughLeadService, which
 * puts it on the queue. Both public methods catch every exception and only log it, so callers get
 * neither a result nor an exception back.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using DalsalixBlocks.Genesis.Framework.RowLevelSecurity.Contracts.Repositories;
using ArcLeadVm = Dalsalix.Arc.Entities.ArcLead.ArcLeadVm;
using Comment = Dalsalix.Arc.Entities.ArcLead.Comment;
using FileInfo = Dalsalix.Arc.Entities.ArcLead.FileInfo;
using NewAssignedToInfo = Dalsalix.Arc.Entities.ArcLead.NewAssignedToInfo;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

public class LeadHelperService
{
    /// <summary>
    /// Queue name that AddLeadThroughLeadService sends to; it is public, so other code can refer to
    /// the same listener.
    /// </summary>
    public const string ArcLeadServiceQueue = "Arc.Lead.Listener";
    private readonly ILogger<LeadHelperService> _logger;
    private readonly IServiceClient _serviceClient;
    private readonly IArcBusinessRepository _repo;

    public LeadHelperService(ILogger<LeadHelperService> logger,
        IServiceClient serviceClient,
        IArcBusinessRepository repo,
        IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider)
    {
        _logger = logger;
        _serviceClient = serviceClient;
        _repo = repo;
    }

    /// <summary>
    /// Puts the command on ArcLeadServiceQueue through the service client. A failure to send is
    /// logged with its message and swallowed, so the method returns normally whether or not the
    /// command was queued.
    /// </summary>
    public void AddLeadThroughLeadService(AddContactCommand addContactCommand)
    {
        try
        {
            _logger.LogInformation("Sending to LeadService to create ArcLead");
            _serviceClient.SendToQueue<bool>(ArcLeadServiceQueue, addContactCommand);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }
    }

    /// <summary>
    /// Builds the command from the lead, but takes phone, first name and last name from the
    /// parameters instead of from the lead. A null lead returns without logging or sending. The
    /// company lookup is awaited while the initializer runs inside the try, so a repository
    /// exception is logged and nothing is sent.
    /// </summary>
    public async Task EditLeadThroughLeadService(ArcLead lead, string phone, string firstName, string lastName,
        string? contactSource = null)
    {
        try
        {
            if (lead == null)
                return;

            _logger.LogInformation("Lead found for edit through Lead Service");

            // A null DateOfBirth becomes the minimum timestamp string, so the field is never null.
            // NumberOfSkills is 0 when Skills is null, IsAvailable is always false on this path,
            // and ContactSource falls back to ArcBusiness. A lead without a company is sent with no
            // company name.
            var addContactCommand = new AddContactCommand
            {
                ConnectionsBought = lead.ConnectionsBought,
                DateOfBirth = lead.DateOfBirth is null ? "0001-01-01T00:00:00Z" : lead.DateOfBirth.ToString(),
                Designation = lead.Designation,
                Email = lead.Email,
                Experiences = lead.Experiences,
                ExternalId = lead.ExternalId,
                IsDoubleOptIn = lead.IsDoubleOptIn,
                JoinedFrom = lead.JoinedForm,
                KYCVerification = lead.KYCVerification ,
                Languages = lead.Languages,
                MatchingSkills = lead.MatchingSkills,
                MetaTags = lead.MetaTags?.ToList(),
                ProposedUserId = lead.ProposedUserId,
                Salutation = lead.Salutation,
                Skills = lead.Skills,
                TotalConnections = lead.TotalConnections,
                ContactSource = contactSource ?? EventSources.ArcBusiness,
                AddressLine = PrepareAddressLine(lead.Addresses),
                City = PrepareCity(lead.Addresses),
                CompanyName = (await _repo.GetArcCompanyForLead(lead.CompanyId))?.Name,
                Country = PrepareCountry(lead.Addresses),
                LastName = lastName,
                Phone = phone,
                LeadType = lead.LeadType?.ToList(),
                MaritalStatus = lead.MaritalStatus,
                Nationality = PrepareNationality(lead.Nationality),
                NumberOfSkills = lead.Skills == null ? 0 : lead.Skills.Count,
                PostalCode = PreparePostalCode(lead.Addresses),
                State = PrepareState(lead.Addresses),
                Street = PrepareStreet(lead.Addresses),
                SubscriptionStatus = lead.IsCampaignSubscribed,
                FirstName = firstName,
                Gender = lead.Sex,
                IsAvailable = false,
                ItemId = lead.ItemId,
                Language = lead.Language,
                FacebookUrl =
                    PrepareSocialMediaUrl(lead.Urls, SocialMediaConstants.Facebook),
                LinkedInUrl =
                    PrepareSocialMediaUrl(lead.Urls, SocialMediaConstants.LinkedIn),
                YoutubeUrl =
                    PrepareSocialMediaUrl(lead.Urls, SocialMediaConstants.Youtube),
                InstagramUrl =
                    PrepareSocialMediaUrl(lead.Urls, SocialMediaConstants.Instagram),
                TwitterUrl =
                    PrepareSocialMediaUrl(lead.Urls, SocialMediaConstants.Twitter),
            };
            // Sending errors are caught inside AddLeadThroughLeadService, so the next log line is
            // written even when queuing failed.
            AddLeadThroughLeadService(addContactCommand);
            _logger.LogInformation("Sent to Lead Service for edit");
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }
    }

    /// <summary>
    /// Picks the first URL whose Name equals socialMediaType under ordinal, case-sensitive string
    /// equality and returns its Link. A null list, no match or a null Link all give an empty
    /// string, so every URL field on the command is non-null.
    /// </summary>
    private string PrepareSocialMediaUrl(List<BaseUrl>? urls, string socialMediaType)
    {
        if (urls == null)
        {
            return string.Empty;
        }

        var url = urls.Find(x => x.Name == socialMediaType);
        if (url is null)
        {
            return string.Empty;
        }

        return url.Link ?? string.Empty;
    }

    /// <summary>
    /// Each address helper emits one segment per list entry and writes an empty segment for a null
    /// address or a null field. This keeps the nth segment of Street, City, State and the other
    /// address fields pointing at the same address. For example, addresses with Street "Main", a
    /// null entry and Street "Elm" give "Main::::::Elm". A null list and an empty list both give an
    /// empty string.
    /// </summary>
    private string PrepareStreet(List<BaseAddress>? addresses)
    {
        if (addresses == null)
            return string.Empty;
        var finalAddress = new List<string>();
        foreach (var address in addresses)
        {
            if (address == null || address.Street == null)
                finalAddress.Add("");
            else
                finalAddress.Add(address.Street);
        }

        return string.Join(":::", finalAddress.Select(x => x));
    }

    /// <summary>
    /// Same per-entry joining as PrepareStreet, reading State.
    /// </summary>
    private string PrepareState(List<BaseAddress>? addresses)
    {
        if (addresses == null)
            return string.Empty;

        var finalAddress = new List<string>();
        foreach (var address in addresses)
        {
            if (address == null || address.State == null)
                finalAddress.Add("");
            else
                finalAddress.Add(address.State);
        }

        return string.Join(":::", finalAddress.Select(x => x));
    }

    private string PreparePostalCode(List<BaseAddress>? addresses)
    {
        if (addresses == null)
            return string.Empty;

        var finalAddress = new List<string>();
        foreach (var address in addresses)
        {
            if (address == null || address.PostalCode == null)
                finalAddress.Add("");
            else
                finalAddress.Add(address.PostalCode);
        }

        return string.Join(":::", finalAddress.Select(x => x));
    }

    /// <summary>
    /// Works like the address helpers but over the nationality list, so its segment count follows
    /// the number of nationalities, not addresses. An entry with a null Name becomes an empty
    /// segment.
    /// </summary>
    private string PrepareNationality(List<BaseNationality>? nationalities)
    {
        if (nationalities == null)
            return string.Empty;

        var finalNationalities = new List<string>();
        foreach (var nationality in nationalities)
        {
            if (nationality == null || nationality.Name == null)
                finalNationalities.Add("");
            else
                finalNationalities.Add(nationality.Name);
        }

        return string.Join(":::", finalNationalities.Select(x => x));
    }

    private string PrepareAddressLine(List<BaseAddress>? addresses)
    {
        if (addresses == null)
            return string.Empty;

        var finalAddress = new List<string>();
        foreach (var address in addresses)
        {
            if (address == null || address.AddressLine == null)
                finalAddress.Add("");
            else
                finalAddress.Add(address.AddressLine);
        }

        return string.Join(":::", finalAddress.Select(x => x));
    }

    private string PrepareCity(List<BaseAddress>? addresses)
    {
        if (addresses == null)
            return string.Empty;

        var finalAddress = new List<string>();
        foreach (var address in addresses)
        {
            if (address == null || address.City == null)
                finalAddress.Add("");
            else
                finalAddress.Add(address.City);
        }

        return string.Join(":::", finalAddress.Select(x => x));
    }

    /// <summary>
    /// Country is an object here, so a missing Country and a Country without a Name both give an
    /// empty segment for that address.
    /// </summary>
    private string PrepareCountry(List<BaseAddress>? addresses)
    {
        if (addresses == null)
            return string.Empty;

        var finalCountry = new List<string>();
        foreach (var address in addresses)
        {
            if (address == null || address.Country == null || address.Country.Name == null)
                finalCountry.Add("");
            else
                finalCountry.Add(address.Country.Name);
        }

        return string.Join(":::", finalCountry.Select(x => x));
    }
}
