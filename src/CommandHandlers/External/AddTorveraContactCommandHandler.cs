/*
 * Adds or refreshes a contact lead from an incoming command. After validation, it looks up an
 * unsubscribed or deleted record by email and phone. Depending on the opt-in flag and email, that
 * record is either moved back to the active leads or updated where it is and the method returns.
 * Otherwise an active duplicate is looked up, and a lead is either built by CreateTorveraLead or
 * merged by UpdateTorveraLead, then upserted; a double opt-in email may be queued. Both builders
 * share the country list lookup and the day/month/year birth date parsing through monthsOfBirth.
 */
using FluentValidation;
using Log = Microsoft.Extensions.Logging.LoggerExtensions;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using MongoDB.Driver;
using System.Reflection;
using Dalsalix.Blocks.Business.Signature.Services.Helpers;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.External
{
    /// <summary>
    /// Only the async path does work; the synchronous Handle always throws.
    /// </summary>
    public class AddTorveraContactCommandHandler : ICommandHandler<AddTorveraContactCommand, CommandResponse>
    {
        private readonly AddTorveraContactCommandValidator _validator;
        private readonly ILogger<AddTorveraContactCommandHandler> _logger;
        private readonly IExternalRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IConfiguration _configuration;
        private readonly IServiceClient _serviceClient;
        /// <summary>
        /// Provides both duplicate lookups used by HandleAsync, each given the same email and phone
        /// command.
        /// </summary>
        private readonly CheckDuplicateLeadService checkDuplicateLeadService;
        /// <summary>
        /// Maps the two-digit month text from the middle part of a birth date to an abbreviation.
        /// Keys must match exactly after Trim, so "1" instead of "01" finds nothing and
        /// MonthOfBirth becomes "".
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
            { "12", "Dec" },
        };

        public AddTorveraContactCommandHandler(AddTorveraContactCommandValidator validator, ILogger<AddTorveraContactCommandHandler> logger,
            IExternalRepository repository, ISecurityContextProvider securityContextProvider, IConfiguration configuration,
            IServiceClient serviceClient, CheckDuplicateLeadService checkDuplicateLeadService)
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
        /// Always throws NotSupportedException; callers must use HandleAsync.
        /// </summary>
        public CommandResponse Handle(AddTorveraContactCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<CommandResponse> HandleAsync(AddTorveraContactCommand command)
        {

            // Validate command
            var validation = _validator.Validate(command);
            // A failed validation returns the validation result before any lookup or write
            // happens.
            if (!validation.IsValid)
            {
                return new CommandResponse(validation);
            }

            // One email and phone query object serves both the unsubscribed lookup and the active
            // lookup below.
            CheckDuplicateLeadCommand checkDuplicateLeadCommand = new CheckDuplicateLeadCommand
            {
                Email = command.Email,
                Phone = command.Phone,
            };


            // A non-empty id means a matching record exists in the unsubscribed/deleted store.
            var existingUnsubscribedLeadId = await checkDuplicateLeadService.CheckUnsubscribedDeletedTorveraDuplicate(checkDuplicateLeadCommand);
            if (!string.IsNullOrEmpty(existingUnsubscribedLeadId))
            {
                var unsubscribedLead = await _repository.GetTorveraUnsubscribedDeletedLeadById(existingUnsubscribedLeadId);

                // Serializing and deserializing copies the stored record into a TorveraLead by
                // matching property names; properties without a counterpart keep their defaults.
                var convertedLead = JsonConvert.DeserializeObject<TorveraLead>(JsonConvert.SerializeObject(unsubscribedLead));
                // Restores when double opt-in is requested and the stored record has an email, or
                // whenever the command carries no email. For example, IsDoubleOptIn false with an
                // empty Email still restores, while IsDoubleOptIn false with an email updates in
                // place.
                if ((command.IsDoubleOptIn && !String.IsNullOrWhiteSpace(unsubscribedLead.Email)) || String.IsNullOrWhiteSpace(command.Email))
                {
                    // Restored leads restart as double opt-in, not subscribed and not
                    // self-unsubscribed. There is no return here, so control continues to the
                    // active-lead lookup below.
                    convertedLead.IsDoubleOptIn = true;
                    convertedLead.IsCampaignSubscribed = false;
                    convertedLead.IsSelfUnsubscibed = false;
                    convertedLead.LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId;
                    convertedLead.LastUpdateDate = DateTime.UtcNow;
                    convertedLead.UnSubscriptionDate = DateTime.UtcNow;
                    // The upsert runs before the delete, so a failure between the two leaves the
                    // record in the unsubscribed store rather than in neither store.
                    await _repository.UpsertTorveraLead(convertedLead);
                    await _repository.DeleteTorveraUnsubscribedDeletedLead(convertedLead.ItemId);
                }
                else
                {
                    // This branch keeps the record unsubscribed. The command's data is merged in,
                    // the record is converted back to the unsubscribed type and written, and an
                    // empty response is returned without touching active leads or queueing email.
                    // UpdateTorveraLead may reset IsDoubleOptIn from the command.
                    convertedLead.IsDoubleOptIn = false;
                    convertedLead = await UpdateTorveraLead(command, convertedLead);
                    unsubscribedLead = JsonConvert.DeserializeObject<TorveraUnsubscribedDeletedLead>(JsonConvert.SerializeObject(convertedLead));
                    await _repository.UpdateTorveraUnsubscribedDeletedLead(unsubscribedLead);
                    return new CommandResponse();
                }
            }


            // An empty id means no active lead matches, so a new one is created; otherwise the
            // stored lead is merged.
            var existingLeadId = await checkDuplicateLeadService.CheckTorveraDuplicate(checkDuplicateLeadCommand);
            TorveraLead lead;
            if (string.IsNullOrEmpty(existingLeadId)) lead = await CreateTorveraLead(command);
            else
            {
                var command1 = command;
                // The existing lead is loaded by GetTorveraCustomer and updated in place with the
                // command's values.
                lead = await UpdateTorveraLead(command1, await _repository.GetTorveraCustomer(existingLeadId));
            }

            // The upsert's response is what HandleAsync returns in both the create and update
            // cases.
            var response = await _repository.UpsertTorveraLead(lead);
            if (string.IsNullOrEmpty(existingLeadId))
            {
                // For a new lead, an opt-in email is queued only when double opt-in was requested
                // and an email was given.
                if (lead.IsDoubleOptIn && !string.IsNullOrEmpty(lead.Email))
                {
                    SendDoubleOptInEmailCommand queuecmd = new() { LeadId = lead.ItemId, EntityName = "TorveraLeads" };
                    _serviceClient.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", queuecmd);
                }
            }
            else
            {
                // For an existing lead, the lead must also not be self-unsubscribed and not
                // already subscribed, so confirmed contacts are not asked again.
                if (!lead.IsSelfUnsubscibed && lead.IsDoubleOptIn && !lead.IsCampaignSubscribed && !string.IsNullOrEmpty(lead.Email))
                {
                    SendDoubleOptInEmailCommand queuecmd = new() { LeadId = lead.ItemId, EntityName = "TorveraLeads" };
                    _serviceClient.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", queuecmd);
                }
            }
            return response;
        }

        /// <summary>
        /// Builds a new, unsaved lead from the command; HandleAsync persists it. Address, birth
        /// date and nationality are set only when the command supplies them.
        /// </summary>
        private async Task<TorveraLead> CreateTorveraLead(AddTorveraContactCommand command)
        {
            _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} - For command - {JsonConvert.SerializeObject(command)}");
            var lead = new TorveraLead();
            // ItemId and ProposedUserId each get a separate new GUID.
            lead.ItemId = Guid.NewGuid().ToString();
            lead.ProposedUserId = Guid.NewGuid().ToString();
            lead.OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            // Lowercased first name, or the fixed "zzzzzzz" when the first name is blank.
            lead.MirrorFirstName = String.IsNullOrWhiteSpace(command.FirstName) ? "zzzzzzz" : command.FirstName.ToLower();
            lead.Tags = new[] { "Is-A-Torvera-Lead" };
            // These null-coalescing assignments apply only if the fresh object left the arrays
            // null.
            lead.MetaTags ??= Array.Empty<string>();
            lead.LeadType ??= Array.Empty<string>();
            lead.Language = "en-US";
            lead.LastUpdateDate = lead.CreateDate = DateTime.UtcNow;
            lead.CreatedBy = lead.LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId;
            lead.IsDoubleOptIn = command.IsDoubleOptIn;
            lead.IsCampaignSubscribed = false;
            lead.Salutation = command.Salutation;
            lead.FirstName = command.FirstName;
            lead.LastName = command.LastName;
            lead.JoinedForm = command.JoinedFrom;
            // The admin role may read, write and update; no role may delete. IdsAllowedToWrite is
            // null while the other id lists are empty arrays.
            lead.RolesAllowedToRead = new string[] { "admin" };
            lead.IdsAllowedToRead = new string[] { };
            lead.RolesAllowedToWrite = new string[] { "admin" };
            lead.IdsAllowedToWrite = null;
            lead.RolesAllowedToUpdate = new string[] { "admin" };
            lead.IdsAllowedToUpdate = new string[] { };
            lead.RolesAllowedToDelete = new string[] { };
            lead.IdsAllowedToDelete = new string[] { };
            lead.UnSubscriptionDate = DateTime.UtcNow;
            // Shop is trimmed unless null or empty, in which case it is copied unchanged.
            lead.Shop = String.IsNullOrEmpty(command.Shop) ? command.Shop : command.Shop.Trim();
            // The trimmed phone is stored both as the single PhoneNumbers entry and as Phone.
            if (!String.IsNullOrWhiteSpace(command.Phone))
            {
                PhoneDetail phoneDetail = new PhoneDetail();
                phoneDetail.Phone = command.Phone.Trim();
                lead.PhoneNumbers = new List<PhoneDetail> { phoneDetail };
                lead.Phone = command.Phone.Trim();
            }
            if (!String.IsNullOrWhiteSpace(command.Email))
            {
                EmailDetail emailDetail = new EmailDetail();
                // The email is trimmed and lowercased in both places. The update path only trims
                // it.
                emailDetail.Email = command.Email.Trim().ToLower();
                lead.Emails = new List<EmailDetail> { emailDetail };
                lead.Email = command.Email.Trim().ToLower();
            }
            // The country list is fetched once and reused for the shipping, billing and
            // nationality lookups.
            var countryData = await _repository.GetAllCountryInfo();
            // A shipping address is kept only when all four parts are non-blank; a partial address
            // is dropped entirely.
            if (!String.IsNullOrWhiteSpace(command.ShippingStreet) && !String.IsNullOrWhiteSpace(command.ShippingState) && !String.IsNullOrWhiteSpace(command.ShippingPostalCode) && !String.IsNullOrWhiteSpace(command.ShippingCountry))
            {
                // A new list is assigned here, so the shipping address, when present, is always
                // first.
                lead.Addresses = new List<BaseAddress>();
                BaseAddress address = new();
                // Type holds a fresh GUID that ShippingLocation points to, linking the lead to
                // this address.
                address.Type = Guid.NewGuid().ToString();
                address.Street = command.ShippingStreet.Trim();
                address.State = command.ShippingState.Trim();
                address.PostalCode = command.ShippingPostalCode.Trim();
                BaseCountry addressCountry = new();
                addressCountry.Name = command.ShippingCountry;
                addressCountry.ShortCode = "";
                if (!String.IsNullOrWhiteSpace(command.ShippingCountry))
                {
                    // The country name is matched case-insensitively and the first match's Code is
                    // used. For example, "germany" matches an entry named "Germany". With no
                    // match, ShortCode stays "".
                    var countries = countryData.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                    if (countries != null && countries.Count > 0)
                    {
                        addressCountry.ShortCode = countries.ElementAt(0).Code;
                    }
                }
                address.Country = addressCountry;
                lead.Addresses.Add(address);
                lead.ShippingLocation = address.Type;
            }
            if (!String.IsNullOrWhiteSpace(command.BillingStreet) && !String.IsNullOrWhiteSpace(command.BillingState) && !String.IsNullOrWhiteSpace(command.BillingPostalCode) && !String.IsNullOrWhiteSpace(command.BillingCountry))
            {
                // `??=` keeps the shipping address already added, so billing is appended after it.
                lead.Addresses ??= new List<BaseAddress>();
                BaseAddress address = new();
                address.Type = Guid.NewGuid().ToString();
                address.Street = command.BillingStreet.Trim();
                address.State = command.BillingState.Trim();
                address.PostalCode = command.BillingPostalCode.Trim();
                BaseCountry addressCountry = new();
                addressCountry.Name = command.BillingCountry;
                addressCountry.ShortCode = "";
                if (!String.IsNullOrWhiteSpace(command.BillingCountry))
                {
                    var countries = countryData.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                    if (countries != null && countries.Count > 0)
                    {
                        addressCountry.ShortCode = countries.ElementAt(0).Code;
                    }
                }
                address.Country = addressCountry;
                lead.Addresses.Add(address);
                // BillingLocation points to the billing address's GUID Type, in the same way
                // ShippingLocation does.
                lead.BillingLocation = address.Type;
            }
            if (!String.IsNullOrWhiteSpace(command.DateOfBirth))
            {
                try
                {
                    // The input is read as day/month/year and reordered to month/day/year for
                    // TryParse. For example, "25/12/1990" becomes "12/25/1990", giving 25 Dec 1990
                    // and MonthOfBirth "Dec" from part "12". TryParse uses the current culture,
                    // and the date must be at least one day before now.
                    var dobParts = command.DateOfBirth.Trim().Split("/");
                    var hasErrorInDateFormat = true;
                    if (dobParts.Length == 3 && DateTime.TryParse((dobParts[1] + "/" + dobParts[0] + "/" + dobParts[2]).Trim(), out DateTime dob) && DateTime.Compare(dob, DateTime.Now.AddDays(-1)) <= 0)
                    {
                        lead.DateOfBirth = dob;
                        hasErrorInDateFormat = false;
                        lead.MonthOfBirth = monthsOfBirth.TryGetValue(dobParts[1].Trim(), out string month) ? month : "";
                    }
                    // Any text that splits wrongly, fails to parse or is too recent sets
                    // DateOfBirth to the fixed earliest-date value instead.
                    if (hasErrorInDateFormat)
                    {
                        lead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged; the lead is still returned without a parsed
                    // birth date.
                    _logger.LogError($"Incorrect Date of Birth Provided - Date of Birth - {command.DateOfBirth} - Error: {ex.StackTrace}");
                }
            }
            // Nationality is always a list, empty when the command has none.
            lead.Nationality = new List<BaseNationality>();
            // Whitespace-only text passes this check but not the inner one, so it adds a
            // nationality with that name and an empty ShortCode.
            if (!String.IsNullOrEmpty(command.Nationality))
            {
                var nationality = new BaseNationality();
                BaseCountry nationalityCountry = new BaseCountry();
                nationalityCountry.Name = command.Nationality;
                nationalityCountry.ShortCode = "";
                if (!String.IsNullOrWhiteSpace(command.Nationality))
                {
                    var countries = countryData.Where(x => x.Name.ToLower().Equals(nationalityCountry.Name.ToLower())).ToList();
                    if (countries != null && countries.Count > 0)
                    {
                        nationalityCountry.ShortCode = countries.ElementAt(0).Code;
                    }
                }
                nationality.Country = nationalityCountry;
                lead.Nationality.Add(nationality);
            }
            return lead;
        }

        /// <summary>
        /// Merges the command into the given lead and returns the same object. Trimmed non-empty
        /// values replace stored ones, and empty values keep them. Nothing is saved here.
        /// </summary>
        private async Task<TorveraLead> UpdateTorveraLead(AddTorveraContactCommand command, TorveraLead lead)
        {
            _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} - For lead - {JsonConvert.SerializeObject(lead.ItemId)} - For command - {JsonConvert.SerializeObject(command)}");
            // Trim is called directly on Salutation, FirstName, LastName, Email, Phone and
            // JoinedFrom, so each must be non-null or a NullReferenceException is thrown.
            lead.Salutation = String.IsNullOrEmpty(command.Salutation.Trim()) ? lead.Salutation : command.Salutation.Trim();
            lead.FirstName = String.IsNullOrEmpty(command.FirstName.Trim()) ? lead.FirstName : command.FirstName.Trim();
            // MirrorFirstName is recomputed from the merged first name, using the same "zzzzzzz"
            // fallback as creation.
            lead.MirrorFirstName = String.IsNullOrWhiteSpace(lead.FirstName) ? "zzzzzzz" : lead.FirstName.ToLower();
            lead.LastName = String.IsNullOrEmpty(command.LastName.Trim()) ? lead.LastName : command.LastName.Trim();
            // Only Email and Phone change here; the Emails and PhoneNumbers lists are left as they
            // were.
            lead.Email = String.IsNullOrEmpty(command.Email.Trim()) ? lead.Email : command.Email.Trim();
            lead.Phone = String.IsNullOrEmpty(command.Phone.Trim()) ? lead.Phone : command.Phone.Trim();
            lead.JoinedForm = String.IsNullOrEmpty(command.JoinedFrom.Trim()) ? lead.JoinedForm : command.JoinedFrom.Trim();
            lead.Shop = String.IsNullOrEmpty(command.Shop) ? lead.Shop : command.Shop.Trim();
            // Any one non-empty part triggers the block, but Street, State and PostalCode are then
            // trimmed, so those must be non-null. No country code lookup is done, so ShortCode
            // stays "".
            if (!String.IsNullOrEmpty(command.ShippingStreet) || !String.IsNullOrEmpty(command.ShippingState) || !String.IsNullOrEmpty(command.ShippingCountry) || !String.IsNullOrEmpty(command.ShippingPostalCode))
            {
                BaseAddress address = new();
                address.Type = Guid.NewGuid().ToString();
                address.Street = command.ShippingStreet.Trim();
                address.State = command.ShippingState.Trim();
                address.PostalCode = command.ShippingPostalCode.Trim();
                BaseCountry addressCountry = new();
                addressCountry.Name = command.ShippingCountry;
                addressCountry.ShortCode = "";
                address.Country = addressCountry;
                if (lead.Addresses == null)
                {
                    lead.Addresses = new List<BaseAddress>();
                    lead.Addresses.Add(address);
                    lead.ShippingLocation = address.Type;
                }
                else if (lead.Addresses.Find(x => x.Street == address.Street && x.State == address.State && x.PostalCode == address.PostalCode && x.Country?.Name == address.Country.Name) == null)
                {
                    lead.Addresses.Add(address);
                    lead.ShippingLocation = address.Type;
                }
            }
            if (!String.IsNullOrEmpty(command.BillingStreet) || !String.IsNullOrEmpty(command.BillingState) || !String.IsNullOrEmpty(command.BillingCountry) || !String.IsNullOrEmpty(command.BillingPostalCode))
            {
                BaseAddress address = new();
                address.Type = Guid.NewGuid().ToString();
                address.Street = command.BillingStreet.Trim();
                address.State = command.BillingState.Trim();
                address.PostalCode = command.BillingPostalCode.Trim();
                BaseCountry addressCountry = new();
                addressCountry.Name = command.BillingCountry;
                addressCountry.ShortCode = "";
                address.Country = addressCountry;
                if (lead.Addresses == null)
                {
                    lead.Addresses = new List<BaseAddress>();
                    lead.Addresses.Add(address);
                    lead.BillingLocation = address.Type;
                }
                else if (lead.Addresses.Find(x => x.Street == address.Street && x.State == address.State && x.PostalCode == address.PostalCode && x.Country?.Name == address.Country.Name) == null)
                {
                    lead.Addresses.Add(address);
                    lead.BillingLocation = address.Type;
                }
            }
            if (!String.IsNullOrWhiteSpace(command.DateOfBirth))
            {
                try
                {
                    var dobParts = command.DateOfBirth.Trim().Split("/");
                    // Parses the same way as on creation, but invalid input leaves the stored
                    // birth date and month untouched.
                    if (dobParts.Length == 3 && DateTime.TryParse((dobParts[1] + "/" + dobParts[0] + "/" + dobParts[2]).Trim(), out DateTime dob) && DateTime.Compare(dob, DateTime.Now.AddDays(-1)) <= 0)
                    {
                        lead.DateOfBirth = dob;
                        lead.MonthOfBirth = monthsOfBirth.TryGetValue(dobParts[1].Trim(), out string month) ? month : "";
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Incorrect Date of Birth Provided - Date of Birth - {command.DateOfBirth} - Error: {ex.StackTrace}");
                }
            }
            if (lead.Nationality == null)
            {
                lead.Nationality = new List<BaseNationality>();
            }
            if (!String.IsNullOrEmpty(command.Nationality))
            {
                // Here the country list is fetched only when a nationality is supplied.
                var country = await _repository.GetAllCountryInfo();
                // Matches existing nationalities by trimmed, case-insensitive country name; each
                // stored entry must have a non-null Country.
                var nationality = lead.Nationality.FirstOrDefault(x => x.Country.Name.ToLower().Trim() == command.Nationality.ToLower().Trim());
                if (nationality == null)
                {
                    var newNationality = new BaseNationality();
                    BaseCountry nationalityCountry = new BaseCountry();
                    nationalityCountry.Name = command.Nationality;
                    nationalityCountry.ShortCode = "";
                    if (!String.IsNullOrWhiteSpace(command.Nationality))
                    {
                        var countries = country.Where(x => x.Name.ToLower().Equals(nationalityCountry.Name.ToLower())).ToList();
                        if (countries != null && countries.Count > 0)
                        {
                            nationalityCountry.ShortCode = countries.ElementAt(0).Code;
                        }
                    }
                    newNationality.Country = nationalityCountry;
                    lead.Nationality.Add(newNationality);
                }
            }
            // The opt-in flag comes from the command only when the lead is neither
            // self-unsubscribed nor subscribed; otherwise the stored flag is kept.
            if (!lead.IsSelfUnsubscibed && !lead.IsCampaignSubscribed)
            {
                lead.IsDoubleOptIn = command.IsDoubleOptIn;
            }
            return lead;
        }
    }
}
