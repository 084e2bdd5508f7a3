/*
 * Adds or updates a lead record for each participant of an incoming event command. HandleAsync
 * validates the command, then loops over the participants. A participant found among unsubscribed
 * or deleted leads is merged into that record in place. Any other participant is either built
 * fresh by CreateTorveraLead or merged into the existing lead by UpdateTorveraLead, then upserted.
 * Both builders attach the command's event to the lead and share the monthsOfBirth table for
 * date-of-birth handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.External;

/// <summary>
/// Only the asynchronous path does work. Handle throws, so callers must go through HandleAsync.
/// </summary>
public class AddHouseOfTorveraContactCommandHandler : ICommandHandler<AddHouseOfTorveraContactCommand, CommandResponse>
{
    private readonly AddHouseOfTorveraContactCommandValidator _validator;
    private readonly ILogger<AddHouseOfTorveraContactCommandHandler> _logger;
    private readonly IExternalRepository _repository;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IConfiguration _configuration;
    private readonly IServiceClient _serviceClient;
    private readonly CheckDuplicateLeadService checkDuplicateLeadService;
    /// <summary>
    /// Maps the two-digit month segment of a date of birth to a short month name. The key must
    /// carry the leading zero: "03" gives "Mar", but "3" is not a key, so MonthOfBirth becomes "".
    /// </summary>
    private readonly Dictionary<string, string> monthsOfBirth = new()
    {
        { "01", "Jan" },
        { "02", "Feb" },
        { "03", "Mar" },
        { "04", "Apr" },
        { "05", "May" },
        { "06", "Jun" },
        { "07", "Jul" },
        { "08", "Aug" },
        { "09", "Sep" },
        { "10", "Oct" },
        { "11", "Nov" },
        { "12", "Dec" }
    };

    public AddHouseOfTorveraContactCommandHandler(AddHouseOfTorveraContactCommandValidator validator,
        ILogger<AddHouseOfTorveraContactCommandHandler> logger, IExternalRepository repository,
        ISecurityContextProvider securityContextProvider, IConfiguration configuration, IServiceClient serviceClient, CheckDuplicateLeadService checkDuplicateLeadService)
    {
        _validator = validator;
        _logger = logger;
        _repository = repository;
        _securityContextProvider = securityContextProvider;
        _configuration = configuration;
        _serviceClient = serviceClient;
        this.checkDuplicateLeadService = checkDuplicateLeadService;
    }

    /// <summary>
    /// Always throws NotSupportedException. The synchronous entry point of the interface is not
    /// supported here.
    /// </summary>
    public CommandResponse? Handle(AddHouseOfTorveraContactCommand command)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the validation result as the response when validation fails, and in that case
    /// nothing is written. Otherwise each participant is processed in order and awaited one at a
    /// time, so a failure partway leaves the earlier participants already saved.
    /// </summary>
    public async Task<CommandResponse?> HandleAsync(AddHouseOfTorveraContactCommand command)
    {
        // Logs the declaring type, the method name, the local time and the whole command
        // serialized to JSON.
        _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)}");

        ValidationResult validationResult = _validator.Validate(command);
        if (!validationResult.IsValid) return new CommandResponse(validationResult);

        // Records whether at least one participant matched an unsubscribed or deleted lead. This
        // flag decides which response is returned at the end.
        bool anyUnsubscribedDeleted = false;
        foreach (Participant participant in command.Participants)
        {
            // add to the torvera lead table or update it if the lead already exists based on the email provided
            CheckDuplicateLeadCommand checkDuplicateLeadCommand = new()
            {
                Email = participant.Email,
                Phone = participant.Phone
            };

            // A non-empty id means the email or phone matched a record in the unsubscribed or
            // deleted set. That record takes priority over the regular duplicate check, and the
            // participant never reaches the regular lead store.
            string unsubscribed_id = await checkDuplicateLeadService.CheckUnsubscribedDeletedTorveraDuplicate(checkDuplicateLeadCommand);
            if (!String.IsNullOrEmpty(unsubscribed_id))
            {
                TorveraUnsubscribedDeletedLead torveralead = await _repository.GetTorveraUnsubscribedDeletedLeadById(unsubscribed_id);
                TorveraLead convertedLead = JsonConvert.DeserializeObject<TorveraLead>(JsonConvert.SerializeObject(torveralead));

                // Double opt-in is reset before the merge, and UpdateTorveraLead does not touch
                // this flag afterwards.
                convertedLead.IsDoubleOptIn = false;
                convertedLead = await UpdateTorveraLead(participant, command.Event, convertedLead);
                TorveraUnsubscribedDeletedLead updatedLead = JsonConvert.DeserializeObject<TorveraUnsubscribedDeletedLead>(JsonConvert.SerializeObject(convertedLead));
                await _repository.UpdateTorveraUnsubscribedDeletedLead(updatedLead);
                anyUnsubscribedDeleted = true;
                // Skips the regular duplicate check and the upsert for this participant. The
                // updated record stays in the unsubscribed or deleted store.
                continue;
            }

            // An empty or null id means no existing lead matched, so a new lead is built.
            // Otherwise the stored customer is loaded by that id and merged with the participant's
            // data.
            string id = await checkDuplicateLeadService.CheckTorveraDuplicate(checkDuplicateLeadCommand);
            TorveraLead lead = string.IsNullOrEmpty(id)
                ? await CreateTorveraLead(participant, command.Event)
                : await UpdateTorveraLead(participant, command.Event, await _repository.GetTorveraCustomer(id));
            await _repository.UpsertTorveraLead(lead);
        }

        // A default response is returned when any participant matched an unsubscribed or deleted
        // record, even if other participants were added normally. The Accepted response with its
        // message is returned only when none matched.
        if (anyUnsubscribedDeleted) return new CommandResponse();

        return new CommandResponse
        {
            HttpStatusCode = System.Net.HttpStatusCode.Accepted,
            ExternalError = "Successfully added a new contact"
        };
    }

    /// <summary>
    /// Builds a complete new lead from one participant and one event. The lead is not saved here,
    /// because the caller upserts it. Salutation, FirstName, LastName, JoinedFrom and Shop are
    /// trimmed without a null check, so they must be non-null.
    /// </summary>
    private async Task<TorveraLead> CreateTorveraLead(Participant participant, Event currentEvent)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For Participant - {JsonConvert.SerializeObject(participant)} - For Event - {JsonConvert.SerializeObject(currentEvent)}");
        // Each new lead gets fresh GUIDs for ItemId and ProposedUserId. It takes the organization
        // and user from the current security context, and access is limited to the "admin" role
        // for read, write and update.
        var lead = new TorveraLead
        {
            ItemId = Guid.NewGuid().ToString(),
            ProposedUserId = Guid.NewGuid().ToString(),
            OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
            MirrorFirstName = string.IsNullOrWhiteSpace(participant.FirstName) ? "zzzzzzz" : participant.FirstName.ToLower(),
            Tags = new[] {"Is-A-Torvera-Lead"},
            MetaTags = new string[] { },
            LeadType =  new string[] { },
            Language = "en-US",
            UnSubscriptionDate = DateTime.UtcNow,
            CreateDate = DateTime.UtcNow,
            LastUpdateDate = DateTime.UtcNow,
            CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
            LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
            IsDoubleOptIn = participant.IsDoubleOptIn,
            IsCampaignSubscribed = false,
            Salutation = participant.Salutation.Trim(),
            FirstName = participant.FirstName.Trim(),
            LastName = participant.LastName.Trim(),
            JoinedForm = participant.JoinedFrom.Trim(),
            Shop = participant.Shop.Trim(),
            RolesAllowedToRead = new[] {"admin"},
            IdsAllowedToRead = Array.Empty<string>(),
            RolesAllowedToWrite = new[] {"admin"},
            IdsAllowedToWrite = null,
            RolesAllowedToUpdate = new[] {"admin"},
            IdsAllowedToUpdate = Array.Empty<string>(),
            RolesAllowedToDelete = Array.Empty<string>(),
            IdsAllowedToDelete = Array.Empty<string>(),
            Events = new List<TorveraEvent>()
        };
        if (participant.Tags != null && participant.Tags.Any())
        {
            // Union keeps the default tag first and drops exact duplicates. For example,
            // {"Is-A-Torvera-Lead"} with {"vip", "vip", "VIP"} gives {"Is-A-Torvera-Lead", "vip",
            // "VIP"}, because the comparison is case-sensitive.
            lead.Tags = lead.Tags.Union(participant.Tags).ToArray();
        }

        // Booking date and time are parsed with the current culture's rules. If a value does not
        // parse, it falls back to 0001-01-01 instead of failing the request.
        TorveraEvent torveraEvent = new()
        {
            ItemId = Guid.NewGuid().ToString(),
            Name = currentEvent.Name.Trim(),
            IsPublicEvent = currentEvent.IsPublicEvent,
            DateOfBooking = DateTime.TryParse(currentEvent.DateOfBooking.Trim(), out DateTime outResult)
                ? outResult
                : DateTime.Parse("0001-01-01T00:00:00Z"),
            TimeOfBooking = DateTime.TryParse(currentEvent.TimeOfBooking.Trim(), out DateTime result)
                ? result
                : DateTime.Parse("0001-01-01T00:00:00Z"),
            CreateDate = DateTime.UtcNow,
            TotalAttendees = currentEvent.TotalAttendees,
            Location = currentEvent.Location,
            OrderId = currentEvent.OrderId
        };
        lead.Events.Add(torveraEvent);

        if (!string.IsNullOrWhiteSpace(participant.Phone))
        {
            PhoneDetail phoneDetail = new()
            {
                Phone = participant.Phone.Trim()
            };
            lead.PhoneNumbers = new List<PhoneDetail>
            {
                phoneDetail
            };
            lead.Phone = participant.Phone.Trim();
        }

        if (!string.IsNullOrWhiteSpace(participant.Email))
        {
            EmailDetail email = new()
            {
                Email = participant.Email.Trim().ToLower()
            };
            lead.Emails = new List<EmailDetail> {email};
            // Email is trimmed and lowercased both for the list entry and for the primary Email
            // field.
            lead.Email = participant.Email.Trim().ToLower();
        }

        // The country list is loaded for every new lead, even when it has no billing address.
        List<CountryInfo> countriesList = await _repository.GetAllCountryInfo();

        // Any one non-blank billing field is enough to create an address. All six fields are then
        // trimmed, so none of them may be null once this branch is taken.
        if (!string.IsNullOrWhiteSpace(participant.BillingAddressLine) ||
            !string.IsNullOrWhiteSpace(participant.BillingStreet) ||
            !string.IsNullOrWhiteSpace(participant.BillingCity) ||
            !string.IsNullOrWhiteSpace(participant.BillingState) ||
            !string.IsNullOrWhiteSpace(participant.BillingPostalCode) ||
            !string.IsNullOrWhiteSpace(participant.BillingCountry))
        {
            lead.Addresses = new List<BaseAddress>();
            BaseAddress address1 = new()
            {
                Type = Guid.NewGuid().ToString(),
                AddressLine = participant.BillingAddressLine.Trim(),
                Street = participant.BillingStreet.Trim(),
                City = participant.BillingCity.Trim(),
                State = participant.BillingState.Trim(),
                PostalCode = participant.BillingPostalCode.Trim(),
            };

            BaseCountry addressCountry = new()
            {
                Name = participant.BillingCountry,
                ShortCode = ""
            };
            if (!string.IsNullOrWhiteSpace(participant.BillingCountry))
            {
                // Countries are matched by name without regard to case, and the code of the first
                // match becomes ShortCode. With no match, ShortCode stays "". For example,
                // "germany" matches a stored name "Germany".
                List<CountryInfo>? countryResult = countriesList.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                if (countryResult != null && countryResult.Count > 0)
                {
                    addressCountry.ShortCode = countryResult.ElementAt(0).Code;
                }
            }

            address1.Country = addressCountry;

            lead.Addresses.Add(address1);
            lead.BillingLocation = address1.Type;
        }



        if (!string.IsNullOrWhiteSpace(participant.DateOfBirth))
        {
            try
            {
                // The input is read as day/month/year and reordered to month/day/year before
                // parsing. For example, "25/03/1990" splits to ["25","03","1990"], is parsed as
                // "03/25/1990", and date[1] = "03" gives MonthOfBirth "Mar". Parsing follows the
                // current culture, so the result depends on that culture's date order.
                string[] date = participant.DateOfBirth.Trim().Split("/");
                bool setDefaultDate = true;
                DateTime translatedDate;
                if (date.Length == 3 && DateTime.TryParse((date[1] + "/" + date[0] + "/" + date[2]).Trim(), out translatedDate))
                {
                    DateTime inputDob = translatedDate;
                    // Only dates at least one day before now are accepted. A date of today or
                    // later is treated like an unparsable one.
                    if (DateTime.Compare(inputDob, DateTime.Now.AddDays(-1)) <= 0)
                    {
                        lead.DateOfBirth = translatedDate;
                        setDefaultDate = false;
                        lead.MonthOfBirth = monthsOfBirth.TryGetValue(date[1].Trim(), out string month) ? month : "";
                    }
                }

                // When parsing fails or the date is too recent, a new lead gets 0001-01-01 as its
                // date of birth. MonthOfBirth is then left unset.
                if (setDefaultDate)
                {
                    lead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Incorrect Date of Birth Provided - Date of Birth - {participant.DateOfBirth} - Error: {ex.StackTrace}");
            }
        }

        lead.Nationality = new List<BaseNationality>();

        return lead;
    }

    /// <summary>
    /// Merges one participant and event into an existing lead and returns the same instance. The
    /// lead is not saved here. A blank incoming name, shop or joined-from value keeps the stored
    /// value. Salutation, FirstName, LastName, JoinedFrom and Shop are trimmed before the emptiness
    /// check, so they must be non-null.
    /// </summary>
    private async Task<TorveraLead> UpdateTorveraLead(Participant participant, Event currentEvent, TorveraLead lead)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For Lead - {JsonConvert.SerializeObject(lead.ItemId)} - For Participant - {JsonConvert.SerializeObject(participant)} - For Event - {JsonConvert.SerializeObject(currentEvent)}");
        lead.Salutation = string.IsNullOrEmpty(participant.Salutation.Trim())
            ? lead.Salutation
            : participant.Salutation.Trim();
        lead.FirstName =
            string.IsNullOrEmpty(participant.FirstName.Trim()) ? lead.FirstName : participant.FirstName.Trim();
        // MirrorFirstName is recomputed from the merged first name, so it stays in step even when
        // the stored name is kept.
        lead.MirrorFirstName =
            string.IsNullOrWhiteSpace(lead.FirstName) ? "zzzzzzz" : lead.FirstName.ToLower();
        lead.LastName = string.IsNullOrEmpty(participant.LastName.Trim())
            ? lead.LastName
            : participant.LastName.Trim();
        lead.JoinedForm = string.IsNullOrEmpty(participant.JoinedFrom.Trim())
            ? lead.JoinedForm
            : participant.JoinedFrom.Trim();
        lead.Shop = string.IsNullOrEmpty(participant.Shop.Trim()) ? lead.Shop : participant.Shop.Trim();
        // update tags
        if (lead.Tags == null)
        {
            lead.Tags = Array.Empty<string>();
        }

        if (participant.Tags != null)
        {
            // Tags are compared trimmed and in lowercase. The existing set is rebuilt on each
            // pass, so duplicates inside the incoming list are also skipped. For example, stored
            // {"VIP"} plus incoming {"vip ", "New", "new"} adds only "New".
            foreach (string tag in participant.Tags)
            {
                string[] existingTags = Array.Empty<string>();
                if (lead.Tags.Any())
                {
                    existingTags = lead.Tags.Select(x => x.Trim().ToLower()).ToArray();
                }

                if (!existingTags.Contains(tag.Trim().ToLower()))
                {
                    lead.Tags = lead.Tags.Append(tag.Trim()).ToArray();
                }
            }
        }

        // update event
        if (lead.Events == null)
        {
            lead.Events = new List<TorveraEvent>();
        }

        // Each call appends a new event entry, so the same event sent twice produces two entries.
        // Unlike CreateTorveraLead, the event name is not trimmed here.
        TorveraEvent torveraEvent = new()
        {
            ItemId = Guid.NewGuid().ToString(),
            Name = currentEvent.Name,
            IsPublicEvent = currentEvent.IsPublicEvent,
            DateOfBooking = DateTime.TryParse(currentEvent.DateOfBooking.Trim(), out DateTime outResult)
                ? outResult
                : DateTime.Parse("0001-01-01T00:00:00Z"),
            TimeOfBooking = DateTime.TryParse(currentEvent.TimeOfBooking.Trim(), out DateTime result)
                ? result
                : DateTime.Parse("0001-01-01T00:00:00Z"),
            CreateDate = DateTime.UtcNow,
            TotalAttendees = currentEvent.TotalAttendees,
            Location = currentEvent.Location,
            OrderId = currentEvent.OrderId
        };
        lead.Events.Add(torveraEvent);

        // update phone
        if (lead.PhoneNumbers == null)
        {
            lead.PhoneNumbers = new List<PhoneDetail>();
        }

        if (!string.IsNullOrWhiteSpace(participant.Phone))
        {
            // The trimmed phone is compared exactly with the stored numbers, and a new entry is
            // added only if it is absent. The primary Phone is overwritten either way.
            if (lead.PhoneNumbers.Find(x => x.Phone == participant.Phone.Trim()) == null)
            {
                PhoneDetail phoneDetail = new()
                {
                    Phone = participant.Phone.Trim()
                };
                lead.PhoneNumbers.Add(phoneDetail);
            }

            lead.Phone = participant.Phone.Trim();
        }

        // update email
        if (lead.Emails == null)
        {
            lead.Emails = new List<EmailDetail>();
        }

        if (!string.IsNullOrWhiteSpace(participant.Email))
        {
            // Email matching ignores case. The list entry is stored lowercased, but the primary
            // Email keeps the participant's casing, trimmed.
            if (lead.Emails.Find(x => x.Email.ToLower() == participant.Email.ToLower().Trim()) == null)
            {
                EmailDetail email = new()
                {
                    Email = participant.Email.ToLower().Trim()
                };
                lead.Emails.Add(email);
            }

            lead.Email = participant.Email.Trim();
        }

        // update address
        if (!string.IsNullOrEmpty(participant.BillingAddressLine) ||
            !string.IsNullOrEmpty(participant.BillingStreet) ||
            !string.IsNullOrEmpty(participant.BillingCity) ||
            !string.IsNullOrEmpty(participant.BillingState) ||
            !string.IsNullOrEmpty(participant.BillingCountry) ||
            !string.IsNullOrEmpty(participant.BillingPostalCode))
        {
            BaseAddress address = new()
            {
                Type = Guid.NewGuid().ToString(),
                AddressLine = participant.BillingAddressLine.Trim(),
                Street = participant.BillingStreet.Trim(),
                City = participant.BillingCity.Trim(),
                State = participant.BillingState.Trim(),
                PostalCode = participant.BillingPostalCode.Trim(),
            };
            BaseCountry addressCountry = new()
            {
                Name = participant.BillingCountry,
                ShortCode = ""
            };
            address.Country = addressCountry;

            if (lead.Addresses == null)
            {
                lead.Addresses = new List<BaseAddress>();
            }

            // An address counts as already known when Street, State, PostalCode and country name
            // match exactly. AddressLine and City are not compared. BillingLocation moves only
            // when a new address is added.
            if (lead.Addresses.Find(x =>
                    x.Street == address.Street && x.State == address.State &&
                    x.PostalCode == address.PostalCode && x.Country.Name == address.Country.Name) == null)
            {
                lead.Addresses.Add(address);
                lead.BillingLocation = address.Type;
            }
        }

        if (!string.IsNullOrWhiteSpace(participant.DateOfBirth))
        {
            try
            {
                string[] date = participant.DateOfBirth.Trim().Split("/");
                DateTime translatedDate;
                // This uses the same day/month/year reordering and the same one-day cutoff as
                // CreateTorveraLead. When parsing fails or the date is too recent, the stored date
                // of birth and month are left unchanged rather than reset.
                if (date.Length == 3 &&
                    DateTime.TryParse((date[1] + "/" + date[0] + "/" + date[2]).Trim(), out translatedDate))
                {
                    if (DateTime.Compare(translatedDate, DateTime.Now.AddDays(-1)) <= 0)
                    {
                        lead.DateOfBirth = translatedDate;
                        lead.MonthOfBirth = monthsOfBirth.TryGetValue(date[1].Trim(), out string month) ? month : "";
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Incorrect Date of Birth Provided - Date of Birth - {participant.DateOfBirth} - Error: {ex.StackTrace}");
            }
        }

        return lead;
    }
}
