/*
 * Validates a tablet connection command and turns it into a Torvera lead, matching people by email
 * and phone through the duplicate-check service. An unsubscribed or deleted record is checked
 * first: it is either moved back into the active lead store or updated where it is, and only the
 * second case returns early. Otherwise a new lead is built by CreateTorveraLead, or an existing
 * one is loaded and merged by UpdateTorveraLead, and then upserted. After the upsert, a double
 * opt-in email request is queued when the lead's flags and email allow it. Both builders share the
 * lookup dictionaries and GetLeadType, and each loads all country info to fill address short
 * codes.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.External
{
    public class AddTorveraTabletConnectionCommandHandler : ICommandHandler<AddTorveraTabletConnectionCommand, CommandResponse>
    {
        private readonly AddTorveraTabletConnectionCommandValidator _validator;
        private readonly ILogger<AddTorveraTabletConnectionCommandHandler> _logger;
        private readonly IExternalRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _serviceClient;

        /// <summary>
        /// Used for both duplicate lookups in HandleAsync: first against unsubscribed or deleted
        /// leads, then against active leads.
        /// </summary>
        private readonly CheckDuplicateLeadService checkDuplicateLeadService;

        /// <summary>
        /// Keyed by the store id as a string. The value is only appended to "countrymanager_" to
        /// form the read role in CreateTorveraLead, and an unknown store id finds no entry.
        /// </summary>
        private readonly Dictionary<string, string> StoreCountryIdMap = new Dictionary<string, string>
        {
            {"1", "5ae80195e4434c1595279d1ac6d03d9b"},
            {"2", "cc76b62cadce4b44ae2b7d7b01927cb5"},
            {"3", "46f1d8bd25f44522a40a0174c035336d"},
            {"4", "78ff2a5d84c047c38f654fe73fb8058b"},
            {"5", "982429d73bae4dc8b3d8eefe84e4fdc4"},
            {"6", "13a339efdefa43c69022a374d194f659"},
            {"7", "e52a288c925b415582a968f60f017c96"},
            {"8", "54e96a2d76a640bcb9c1fb5fba36147a"}
        };

        /// <summary>
        /// Keyed by the store id as a string. CreateTorveraLead copies the value into lead.Shop, so
        /// an unknown store id leaves Shop null.
        /// </summary>
        private readonly Dictionary<string, string> StoreCountryNameMap = new Dictionary<string, string>
        {
            {"1", "Canada"},
            {"2", "United States"},
            {"3", "Europe"},
            {"4", "Switzerland"},
            {"5", "Others"},
            {"6", "China"},
            {"7", "United Kingdom"},
            { "8", "B2B Catalogue" },
        };

        /// <summary>
        /// The lookup is exact and case-sensitive, so "Male" finds nothing while "male" gives
        /// "MALE". The empty-string key exists because CreateTorveraLead turns a blank gender into
        /// "" before the lookup, which yields NOT_SPECIFIED.
        /// </summary>
        private readonly Dictionary<string, string> Gender = new Dictionary<string, string>
        {
            {"male", "MALE"},
            {"female", "FEMALE"},
            {"other", "OTHER"},
            {"not specified", "NOT_SPECIFIED"},
            {"", "NOT_SPECIFIED"}
        };

        public AddTorveraTabletConnectionCommandHandler(AddTorveraTabletConnectionCommandValidator validator,
            ILogger<AddTorveraTabletConnectionCommandHandler> logger,
            IExternalRepository repository, ISecurityContextProvider securityContextProvider,
            IServiceClient serviceClient,
            CheckDuplicateLeadService checkDuplicateLeadService)
        {
            _validator = validator;
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
            _serviceClient = serviceClient;
            this.checkDuplicateLeadService = checkDuplicateLeadService;
        }

        public CommandResponse Handle(AddTorveraTabletConnectionCommand command)
        {
            // Runs the async handler and blocks the calling thread until it finishes.
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<CommandResponse> HandleAsync(AddTorveraTabletConnectionCommand command)
        {
            // When validation fails, the response carries the validation result, and no lookup,
            // write or queue message happens.
            ValidationResult validationResult = _validator.Validate(command);

            if (!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }

            // This single email-and-phone command is passed to both duplicate checks, the
            // unsubscribed one just below and the active one further down.
            var checkDuplicateLeadCommand = new CheckDuplicateLeadCommand
            {
                Email = command.Email,
                Phone = command.Phone
            };
            var unsubscribdeLead = await checkDuplicateLeadService
                .CheckUnsubscribedDeletedTorveraDuplicate(checkDuplicateLeadCommand);
            // A non-empty id means the person matched an unsubscribed or deleted record.
            if (!string.IsNullOrEmpty(unsubscribdeLead))
            {
                var unsubLead = await _repository.GetTorveraUnsubscribedDeletedLeadById(unsubscribdeLead);
                // The JSON round trip copies the unsubscribed record into an TorveraLead by
                // matching property names. Properties the two types do not share are dropped or
                // left at their defaults.
                var leadToConvert = JsonConvert.SerializeObject(unsubLead);
                var convertedLead = JsonConvert.DeserializeObject<TorveraLead>(leadToConvert);
                // && binds tighter than ||, so this reads as (IsDoubleOptIn and the stored record
                // has an email) or the command has no email. For example, IsDoubleOptIn false with
                // a blank command email still takes this branch.
                if (command.IsDoubleOptIn && !string.IsNullOrWhiteSpace(unsubLead.Email) ||
                    string.IsNullOrWhiteSpace(command.Email))
                {
                    // The record goes back into the active store with its flags reset, and the
                    // unsubscribed copy is deleted. There is no return here, so execution goes on
                    // to the active duplicate check, which may then find the lead just upserted
                    // and merge the command into it.
                    convertedLead.IsDoubleOptIn = true;
                    convertedLead.IsCampaignSubscribed = false;
                    convertedLead.IsSelfUnsubscibed = false;
                    // LastUpdatedBy comes from the current security context, not from the command.
                    convertedLead.LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId;
                    convertedLead.LastUpdateDate = DateTime.UtcNow;
                    convertedLead.UnSubscriptionDate = DateTime.UtcNow;
                    await _repository.UpsertTorveraLead(convertedLead);
                    await _repository.DeleteTorveraUnsubscribedDeletedLead(convertedLead.ItemId);
                }
                else
                {
                    // UpdateTorveraLead may overwrite this false with command.IsDoubleOptIn when
                    // the record is neither self-unsubscribed nor campaign-subscribed.
                    convertedLead.IsDoubleOptIn = false;
                    convertedLead = await UpdateTorveraLead(command, convertedLead);
                    // The merged lead is converted back to the unsubscribed type by the same
                    // property-name round trip. The record stays in the unsubscribed store, and
                    // the early return means no active lead is written and no opt-in email is
                    // queued.
                    var unsubLeadToUpdate = JsonConvert.SerializeObject(convertedLead);
                    unsubLead = JsonConvert.DeserializeObject<Dalsalix.Arc.Entities.ArcLead.TorveraUnsubscribedDeletedLead>(unsubLeadToUpdate);
                    await _repository.UpdateTorveraUnsubscribedDeletedLead(unsubLead);
                    return new CommandResponse();
                }
            }
            var existingLeadId =
                await checkDuplicateLeadService.CheckTorveraDuplicate(checkDuplicateLeadCommand);
            // With no active match a fresh lead is built. Otherwise the stored customer is loaded
            // and the command is merged into it.
            var lead = string.IsNullOrEmpty(existingLeadId) ? await CreateTorveraLead(command) : await UpdateTorveraLead(command, await _repository.GetTorveraCustomer(existingLeadId));
            var insertResponse = await _repository.UpsertTorveraLead(lead);

            if (!string.IsNullOrEmpty(existingLeadId))
            {
                // An existing lead needs four things: it is not self-unsubscribed, it has double
                // opt-in, it is not yet campaign-subscribed, and it has an email.
                if (!lead.IsSelfUnsubscibed && lead.IsDoubleOptIn && !lead.IsCampaignSubscribed &&
                    !string.IsNullOrEmpty(lead.Email))
                {
                    SendDoubleOptInEmailCommand doubleOptInCommand = new SendDoubleOptInEmailCommand
                    {
                        LeadId = lead.ItemId,
                        EntityName = "TorveraLeads",
                    };
                    // The queued message carries only the lead id and the entity name.
                    _serviceClient.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", doubleOptInCommand);
                }
            }
            else 
            {
                // A new lead always starts with IsCampaignSubscribed false and IsSelfUnsubscibed
                // left unset, so only the opt-in flag and the email are checked here.
                if (lead.IsDoubleOptIn && !string.IsNullOrEmpty(lead.Email))
                {
                    SendDoubleOptInEmailCommand doubleOptInCommand = new SendDoubleOptInEmailCommand
                    {
                        LeadId = lead.ItemId,
                        EntityName = "TorveraLeads"
                    };
                    _serviceClient.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", doubleOptInCommand);
                }
            }
            // The caller receives the upsert's response, whichever branch built the lead.
            return insertResponse;
        }

        /// <summary>
        /// Builds a new lead from the command: fresh GUIDs for ItemId and ProposedUserId, access
        /// lists derived from the store id, normalized gender and lead type, a lowercased email,
        /// and an address only when some address field is non-blank.
        /// </summary>
        private async Task<TorveraLead> CreateTorveraLead(AddTorveraTabletConnectionCommand command)
        {
            _logger.LogInformation(
                $"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For command - {JsonConvert.SerializeObject(command)}");

            // MirrorFirstName holds the lowercased first name, or "zzzzzzz" when the first name is
            // blank. MetaTags and JoinedForm both take command.JoinedFrom.
            var lead = new TorveraLead
            {
                ItemId = Guid.NewGuid().ToString(),
                ProposedUserId = Guid.NewGuid().ToString(),
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                MirrorFirstName = string.IsNullOrWhiteSpace(command.FirstName)
                    ? "zzzzzzz"
                    : command.FirstName.ToLower(),
                Tags = new[] { "Is-A-Torvera-Lead" },
                MetaTags = new[] { command.JoinedFrom },
                DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z"),
                Language = "en-US",
                CreateDate = DateTime.UtcNow,
                LastUpdateDate = DateTime.UtcNow,
                CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                IsDoubleOptIn = command.IsDoubleOptIn,
                IsCampaignSubscribed = false,
                Salutation = command.Salutation,
                FirstName = command.FirstName,
                LastName = command.LastName,
                JoinedForm = command.JoinedFrom,
                StoreId = command.StoreId
            };

            StoreCountryNameMap.TryGetValue(lead.StoreId.ToString(), out var countryName);
            lead.Shop = countryName;

            var countryId = string.Empty;
            // For an unknown store id, TryGetValue sets countryId to null, and concatenating null
            // gives the read role "countrymanager_". For example, StoreId 3 gives
            // "countrymanager_" followed by the map's value for "3".
            StoreCountryIdMap.TryGetValue(lead.StoreId.ToString(), out countryId);
            // Reading is granted to admin plus the store's country manager role. Writing and
            // updating are granted to admin only, and no role may delete.
            lead.RolesAllowedToRead = new[] { "admin", "countrymanager_" + countryId };
            lead.IdsAllowedToRead = new string[] { };
            lead.RolesAllowedToWrite = new[] { "admin" };
            lead.IdsAllowedToWrite = null;
            lead.RolesAllowedToUpdate = new[] { "admin" };
            lead.IdsAllowedToUpdate = new string[] { };
            lead.RolesAllowedToDelete = new string[] { };
            lead.IdsAllowedToDelete = new string[] { };
            lead.UnSubscriptionDate = DateTime.UtcNow;

            // Turning null into "" matters because Dictionary.TryGetValue throws on a null key.
            // Whitespace becomes "", which maps to NOT_SPECIFIED. The normalized value is also
            // written back onto the command.
            command.Gender = string.IsNullOrWhiteSpace(command.Gender) ? string.Empty : command.Gender;
            // An unrecognized value such as "Male" leaves sex null, so lead.Sex is null.
            Gender.TryGetValue(command.Gender, out var sex);
            lead.Sex = sex;
            lead.LeadType = GetLeadType(command.LeadType);
            lead.Nationality = new List<BaseNationality>();

            // The phone is trimmed but otherwise kept as entered, both in PhoneNumbers and in
            // Phone.
            if (!string.IsNullOrWhiteSpace(command.Phone))
            {
                var phone = new PhoneDetail
                {
                    Phone = command.Phone.Trim()
                };

                lead.PhoneNumbers = new List<PhoneDetail> { phone };
                lead.Phone = command.Phone.Trim();
            }

            // The email is trimmed and lowercased, and the same value goes into Emails and into
            // Email.
            if (!string.IsNullOrWhiteSpace(command.Email))
            {
                var email = new EmailDetail
                {
                    Email = command.Email.Trim().ToLower()
                };
                lead.Emails = new List<EmailDetail> { email };
                lead.Email = command.Email.Trim().ToLower();
            }

            // Country info is loaded on every call, even when the command has no address.
            var allCountryInfo = await _repository.GetAllCountryInfo();
            lead.Addresses = new List<BaseAddress>();

            // A single non-blank address field is enough to create an address. Missing fields
            // become empty strings.
            if (!string.IsNullOrWhiteSpace(command.AddressLine) || !string.IsNullOrWhiteSpace(command.Street) ||
                !string.IsNullOrWhiteSpace(command.City) || !string.IsNullOrWhiteSpace(command.State) ||
                !string.IsNullOrWhiteSpace(command.PostalCode) || !string.IsNullOrWhiteSpace(command.Country))
            {
                var address = new BaseAddress();
                // The random Type acts as the address's id, which ShippingLocation and
                // BillingLocation point to.
                address.Type = Guid.NewGuid().ToString();
                address.AddressLine = command.AddressLine == null ? string.Empty : command.AddressLine.Trim();
                address.City = command.City == null ? string.Empty : command.City.Trim();
                address.Street = command.Street == null ? string.Empty : command.Street.Trim();
                address.State = command.State == null ? string.Empty : command.State.Trim();
                address.PostalCode = command.PostalCode == null ? string.Empty : command.PostalCode.Trim();

                var addressCountry = new BaseCountry();
                addressCountry.Name = command.Country;
                addressCountry.ShortCode = "";

                if (!string.IsNullOrWhiteSpace(command.Country))
                {
                    // Country names are compared in lowercase, so "canada" matches "Canada". The
                    // first match's Code becomes the short code, and no match leaves it as "".
                    List<CountryInfo> addressCountryInfoList = allCountryInfo
                        .Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                    if (addressCountryInfoList != null && addressCountryInfoList.Count > 0)
                    {
                        addressCountry.ShortCode = addressCountryInfoList.ElementAt(0).Code;
                    }
                }

                address.Country = addressCountry;
                lead.Addresses.Add(address);
                lead.ShippingLocation = address.Type;
                lead.BillingLocation = address.Type;
            }

            return lead;
        }

        /// <summary>
        /// Merges the command into a stored lead. Each text field that is blank in the command
        /// keeps its stored value, and a non-blank one overwrites it after trimming. Opt-in, tags,
        /// lead types and addresses are combined rather than replaced.
        /// </summary>
        private async Task<TorveraLead> UpdateTorveraLead(AddTorveraTabletConnectionCommand command, TorveraLead lead)
        {
            _logger.LogInformation(
                $"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For lead - {JsonConvert.SerializeObject(lead.ItemId)} - For command - {JsonConvert.SerializeObject(command)}");

            lead.Salutation = string.IsNullOrEmpty(command.Salutation?.Trim())
                ? lead.Salutation
                : command.Salutation.Trim();
            lead.FirstName =
                string.IsNullOrEmpty(command.FirstName?.Trim()) ? lead.FirstName : command.FirstName.Trim();
            // Recomputed from the merged first name, so it stays in step with FirstName.
            lead.MirrorFirstName = string.IsNullOrWhiteSpace(lead.FirstName) ? "zzzzzzz" : lead.FirstName.ToLower();
            lead.LastName = string.IsNullOrEmpty(command.LastName?.Trim()) ? lead.LastName : command.LastName.Trim();
            // Here the email is trimmed but, unlike in CreateTorveraLead, not lowercased. Only the
            // scalar Email and Phone change, and the Emails and PhoneNumbers lists are left as
            // they are.
            lead.Email = string.IsNullOrEmpty(command.Email?.Trim()) ? lead.Email : command.Email.Trim();
            lead.Phone = string.IsNullOrEmpty(command.Phone?.Trim()) ? lead.Phone : command.Phone.Trim();
            lead.JoinedForm =
                string.IsNullOrEmpty(command.JoinedFrom?.Trim()) ? lead.JoinedForm : command.JoinedFrom.Trim();

            // Union removes duplicates. For example, ["kiosk"] with JoinedFrom "web" becomes
            // ["kiosk","web"], while JoinedFrom "kiosk" leaves ["kiosk"].
            lead.MetaTags = lead.MetaTags == null || lead.MetaTags.Count() == 0
                ? new[] { command.JoinedFrom }
                : lead.MetaTags.ToList().Union(new List<string> { command.JoinedFrom }).ToArray();

            // A blank gender keeps the stored Sex, but an unrecognized value clears it to null,
            // because TryGetValue outputs null on a miss.
            if (!string.IsNullOrWhiteSpace(command.Gender))
            {
                Gender.TryGetValue(command.Gender, out var sex);
                lead.Sex = sex;
            }

            // Lead types accumulate. For example, stored ["RETAILER"] with command "horeca"
            // becomes ["RETAILER","HORECA"], and a blank command type adds nothing.
            lead.LeadType = lead.LeadType == null
                ? GetLeadType(command.LeadType)
                : lead.LeadType.Union(GetLeadType(command.LeadType)).ToArray();

            var allCountryInfo = await _repository.GetAllCountryInfo();

            // This uses IsNullOrEmpty, unlike CreateTorveraLead, so a whitespace-only field such
            // as " " also creates an address, made of trimmed empty strings.
            if (!string.IsNullOrEmpty(command.AddressLine) || !string.IsNullOrEmpty(command.Street) ||
                !string.IsNullOrEmpty(command.City) || !string.IsNullOrEmpty(command.State) ||
                !string.IsNullOrEmpty(command.Country) || !string.IsNullOrEmpty(command.PostalCode))
            {
                var address = new BaseAddress();
                address.Type = Guid.NewGuid().ToString();
                address.AddressLine = command.AddressLine == null ? string.Empty : command.AddressLine.Trim();
                address.City = command.City == null ? string.Empty : command.City.Trim();
                address.Street = command.Street == null ? string.Empty : command.Street.Trim();
                address.State = command.State == null ? string.Empty : command.State.Trim();
                address.PostalCode = command.PostalCode == null ? string.Empty : command.PostalCode.Trim();

                var addressCountry = new BaseCountry();
                addressCountry.Name = command.Country;
                addressCountry.ShortCode = "";

                if (!string.IsNullOrWhiteSpace(command.Country))
                {
                    List<CountryInfo> addressCountryInfoList = allCountryInfo
                        .Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                    if (addressCountryInfoList != null && addressCountryInfoList.Count > 0)
                    {
                        addressCountry.ShortCode = addressCountryInfoList.ElementAt(0).Code;
                    }
                }

                address.Country = addressCountry;
                // With no stored addresses, the new one becomes the only address and both the
                // shipping and billing location.
                if (lead.Addresses == null)
                {
                    lead.Addresses = new List<BaseAddress>();
                    lead.Addresses.Add(address);
                    lead.ShippingLocation = address.Type;
                    lead.BillingLocation = address.Type;
                }
                else if (lead.Addresses.Find(x => x.AddressLine == address.AddressLine &&
                                                  x.Street == address.Street && x.City == address.City &&
                                                  x.State == address.State &&
                                                  x.PostalCode == address.PostalCode &&
                                                  x.Country.Name == address.Country.Name) == null)
                {
                    lead.Addresses.Add(address);
                    lead.ShippingLocation = address.Type;
                    lead.BillingLocation = address.Type;
                }
            }

            // Guarantees a non-null Nationality list, which CreateTorveraLead always sets.
            if (lead.Nationality == null)
            {
                lead.Nationality = new List<BaseNationality>();
            }

            // The command's opt-in choice applies only when the lead is neither self-unsubscribed
            // nor already campaign-subscribed. In every other case the stored flag is kept.
            if (!lead.IsSelfUnsubscibed && !lead.IsCampaignSubscribed)
            {
                lead.IsDoubleOptIn = command.IsDoubleOptIn;
            }

            return lead;
        }

        /// <summary>
        /// Maps a free-text lead type to a one-element array of codes. The three known labels match
        /// case-insensitively after trimming, so " Retailer " gives ["RETAILER"]. A null or blank
        /// value gives an empty array.
        /// </summary>
        private string[] GetLeadType(string leadType)
        {
            leadType = string.IsNullOrWhiteSpace(leadType) ? string.Empty : leadType;
            switch (leadType.Trim().ToLower())
            {
                case "retailer":
                    return new[] { "RETAILER" };
                case "business client":
                    return new[] { "BUSINESS_CLIENT" };
                case "horeca":
                    return new[] { "HORECA" };
                case "":
                    return new string[] { };
                default:
                    // An unknown label is returned as given, untrimmed and with its original case,
                    // so "Wholesale" gives ["Wholesale"].
                    return new[] { leadType };
            }
        }
    }
}
