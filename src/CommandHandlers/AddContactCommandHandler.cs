/*
 * Adds a contact from an AddContactCommand as an ArcLead record: the command is validated, then a
 * duplicate check on email and phone chooses between building a new lead and updating an existing
 * one, and the repository inserts or updates it. CreateArcLead builds a fresh lead from the
 * command. It fills in new ids, the caller's organization and user, fixed access lists, and
 * optional address, birth date, phone and email. UpdateArcLead loads the stored lead and overlays
 * only the non-blank command values, merging meta tags and adding an address only when it is not
 * already present. Both builders share the country lookup and the two-digit month table. A double
 * opt-in mail is queued after the insert for new leads, and for existing leads inside
 * UpdateArcLead when the flag changes, which happens before the update is written.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Newtonsoft.Json;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using FluentValidation.Results;
using DalsalixBlocks.Uam.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Entities;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    /// <summary>
    /// Keeps no per-call state; every field is assigned once, either in the constructor or, for the
    /// month table, at initialization.
    /// </summary>
    public class AddContactCommandHandler : ICommandHandler<AddContactCommand, CommandResponse>
    {
        private readonly IUamServiceClient _uamServiceClient;
        private readonly ILogger<ClientSecretCommandHandler> _logger;
        private readonly IArcBusinessRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IConfiguration _configuration;
        private readonly CheckDuplicateLeadService checkDuplicateLeadService;
        private readonly IServiceClient _serviceClient;
        private readonly AddContactCommandValidator _validator;
        /// <summary>
        /// Maps two-digit month strings to three-letter names and is looked up with the middle
        /// fragment of a d/M date, so '05/03/1990' gives "Mar" while '5/3/1990' finds no key and
        /// leaves MonthOfBirth empty.
        /// </summary>
        private readonly Dictionary<string, string> monthsOfBirth = new()
                {
                    { "01", "Jan"},
                    { "02", "Feb"},
                    { "03", "Mar"},
                    { "04", "Apr"},
                    { "05", "May"},
                    { "06", "Jun"},
                    { "07", "Jul"},
                    { "08", "Aug"},
                    { "09", "Sep"},
                    { "10", "Oct"},
                    { "11", "Nov"},
                    { "12", "Dec"}
                };
        public AddContactCommandHandler(
            IServiceClient serviceClient,
            IConfiguration configuration,
            IUamServiceClient uamServiceClient,
            ILogger<ClientSecretCommandHandler> logger,
            IArcBusinessRepository repository,
            ISecurityContextProvider securityContextProvider,
            CheckDuplicateLeadService checkDuplicateLeadService,
            AddContactCommandValidator validator)
        {
            _uamServiceClient = uamServiceClient;
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
            _configuration = configuration;
            this.checkDuplicateLeadService = checkDuplicateLeadService;
            _serviceClient = serviceClient;
            _validator = validator;
        }

        /// <summary>
        /// Builds the double opt-in command from the lead's ItemId and the entity collection name;
        /// both callers invoke it only when the lead has an email and IsDoubleOptIn is true.
        /// </summary>
        private void SendDoubleOptInMail(string leadId, string entityName)
        {

            var command = new SendDoubleOptInEmailCommand()
            {
                LeadId = leadId,
                EntityName = entityName
            };
            // The mail is queued rather than sent here; the listener picks up the command later.
            _serviceClient.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", command);
        }

        /// <summary>
        /// Validation runs first and returns its errors without touching the repository; otherwise
        /// the duplicate check decides between inserting a new lead and updating the one it found.
        /// </summary>
        public async Task<CommandResponse> HandleAsync(AddContactCommand command)
        {
            var validationResult = _validator.Validate(command);

            if (!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }

            CheckDuplicateLeadCommand check = new CheckDuplicateLeadCommand()
            {
                Email = command.Email,
                Phone = command.Phone
            };

            // Given the command's email and phone, CheckDuplicate yields the ItemId of an existing
            // lead, and a null or empty value is taken below as no match.
            var leadItemId = await checkDuplicateLeadService.CheckDuplicate(check);

            if (string.IsNullOrEmpty(leadItemId))
            {
                var arcLead = await CreateArcLead(command);

                var response = await _repository.InsertArcLead(arcLead);

                // The mail is queued only after the insert call returns, so the listener gets the
                // ItemId of a lead already passed to the repository; a lead without an email gets
                // no mail even when it opts in.
                if (arcLead.IsDoubleOptIn == true && !string.IsNullOrEmpty(arcLead.Email))
                {
                    this.SendDoubleOptInMail(arcLead.ItemId, "ArcLeads");
                }

                return response;
            }
            else
            {
                // UpdateArcLead may itself queue the opt-in mail, before the update below is
                // written.
                var arcLead = await UpdateArcLead(command, leadItemId);

                var result = await _repository.UpdateArcLead(arcLead);

                // The update path reports its outcome as a message in ExternalError, chosen by
                // whether the repository acknowledged the write.
                return new CommandResponse()
                {
                    ExternalError = result.IsAcknowledged ? "Successfully updated a new contact" : "Update contact was unsuccessful"
                };
            }
        }

        /// <summary>
        /// Builds an ArcLead in memory without saving it; ids are fresh GUIDs, and the organization
        /// and creator come from the current security context.
        /// </summary>
        private async Task<ArcLead> CreateArcLead(AddContactCommand command)
        {
            // Logs the declaring type, the method name, the local time and the whole command
            // serialized as JSON.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var salutations = await _repository.GetSalutations();
            // Matches case-insensitively against the trimmed input and stores the repository's own
            // spelling: ' mr ' matches a stored 'Mr' and saves 'Mr', while no match leaves
            // Salutation empty.
            var salutation = salutations.Find(x => x.Value.ToLower() == command.Salutation.ToLower().Trim());

            // FirstName is trimmed, but MirrorFirstName lowercases the untrimmed input, so ' Anna'
            // gives FirstName 'Anna' and MirrorFirstName ' anna'; an empty first name gives the
            // fixed "zzzzzzz". Campaign subscription starts as the inverse of the opt-in flag.
            var lead = new ArcLead()
            {
                ItemId = Guid.NewGuid().ToString(),
                ProposedUserId = Guid.NewGuid().ToString(),
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                Salutation = salutation == null ? string.Empty : salutation.Value,
                FirstName = command.FirstName.Trim(),
                LastName = command.LastName.Trim(),
                MirrorFirstName = string.IsNullOrEmpty(command.FirstName) ? "zzzzzzz" : command.FirstName.ToLower(),
                Tags = new string[] { "Is-A-Lead" },
                MetaTags = command.MetaTags == null ? new string[0] : command.MetaTags.ToArray(),
                LeadType = new string[0],
                IsDoubleOptIn = command.IsDoubleOptIn,
                IsCampaignSubscribed = !command.IsDoubleOptIn,
                Language = "en-US"
            };
            // Both timestamps share one UtcNow reading, so a new lead starts with equal create and
            // update dates.
            lead.CreateDate = lead.LastUpdateDate = DateTime.UtcNow;
            lead.CreatedBy = lead.LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId;
            lead.JoinedForm = command.JoinedFrom.Trim();
            lead.Nationality = new();
            // Read, update and delete share the same three roles scoped to the organization. Read
            // and update also list the creating user and the proposed user, delete lists the
            // creator only, and both write lists are left null.
            lead.RolesAllowedToRead = new string[] { "admin", $"admin_{lead.OrganizationId}", $"user_{lead.OrganizationId}" };
            lead.IdsAllowedToRead = new string[] { _securityContextProvider.GetSecurityContext().UserId, lead.ProposedUserId };
            lead.RolesAllowedToWrite = null;
            lead.IdsAllowedToWrite = null;
            lead.RolesAllowedToUpdate = new string[] { "admin", $"admin_{lead.OrganizationId}", $"user_{lead.OrganizationId}" };
            lead.IdsAllowedToUpdate = new string[] { _securityContextProvider.GetSecurityContext().UserId, lead.ProposedUserId };
            lead.RolesAllowedToDelete = new string[] { "admin", $"admin_{lead.OrganizationId}", $"user_{lead.OrganizationId}" };
            lead.IdsAllowedToDelete = new string[] { _securityContextProvider.GetSecurityContext().UserId };

            // The country table is loaded even when no address is given; an address is built as
            // soon as any one of the six fields has text.
            var countryInfo = await _repository.GetAllCountryInfo();
            if (!string.IsNullOrEmpty(command.AddressLine) || !string.IsNullOrWhiteSpace(command.Street) || !string.IsNullOrEmpty(command.City) || !string.IsNullOrWhiteSpace(command.State) || !string.IsNullOrWhiteSpace(command.PostalCode) || !string.IsNullOrWhiteSpace(command.Country))
            {
                lead.Addresses = new List<BaseAddress>();
                BaseAddress address = new BaseAddress()
                {
                    ItemId = Guid.NewGuid().ToString(),
                    AddressLine = command.AddressLine?.Trim(),
                    Street = command.Street.Trim(),
                    State = command.State.Trim(),
                    City = command.City.Trim(),
                    PostalCode = command.PostalCode.Trim()
                };
                // Country keeps the name exactly as sent and an empty ShortCode unless the lookup
                // below succeeds.
                var addressCountry = new BaseCountry()
                {
                    Name = command.Country,
                    ShortCode = ""
                };
                if (!string.IsNullOrWhiteSpace(command.Country))
                {
                    // Matches the name case-insensitively and takes the code from the first match:
                    // 'germany' picks up the Code of an entry named 'Germany', and no match leaves
                    // ShortCode as "".
                    var country = countryInfo.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                    if (country != null && country.Count > 0)
                    {
                        addressCountry.ShortCode = country.ElementAt(0).Code;
                    }
                }
                address.Country = addressCountry;
                lead.Addresses.Add(address);
            }
            // Accepts day/month/year with a two- or four-digit year in invariant culture, and only
            // dates at least one day before now; '31/12/1999' parses, while '12/31/1999' fails
            // because 31 is not a month.
            if (!string.IsNullOrWhiteSpace(command.DateOfBirth))
            {
                try
                {
                    var dateFragments = command.DateOfBirth.Trim().Split('/');
                    var shouldGetCurrentDate = true;
                    if (
                        dateFragments.Length == 3
                        && DateTime.TryParseExact(command.DateOfBirth.Trim(), new[] { "d/M/yyyy", "d/M/yy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate)
                        && DateTime.Compare(parsedDate, DateTime.Now.AddDays(-1)) <= 0
                        )
                    {
                        lead.DateOfBirth = parsedDate;
                        shouldGetCurrentDate = false;
                        lead.MonthOfBirth = this.monthsOfBirth.TryGetValue(dateFragments[1].Trim(), out string month) ? month : "";
                    }
                    // A non-blank date that fails the checks still sets DateOfBirth, from the
                    // fixed string below, instead of leaving it unset.
                    if (shouldGetCurrentDate)
                    {
                        lead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged with its stack trace and swallowed, so the lead is
                    // still returned and inserted.
                    _logger.LogError("Incorrect Date of Birth Provided - Date of Birth - " + command.DateOfBirth + " - Error: " + exception.StackTrace);
                }
            }
            // Phone and email each go into their detail list and into the single top-level field;
            // the email is trimmed and lowercased, the phone only trimmed.
            if (!string.IsNullOrWhiteSpace(command.Phone))
            {
                PhoneDetail phoneDetai = new()
                {
                    Phone = command.Phone.Trim()
                };
                lead.PhoneNumbers = new() { phoneDetai };
                lead.Phone = command.Phone.Trim();
            }
            if (!string.IsNullOrWhiteSpace(command.Email))
            {
                EmailDetail email = new()
                {
                    Email = command.Email.Trim().ToLower()
                };
                lead.Emails = new() { email };
                lead.Email = command.Email.Trim().ToLower();
            }

            // The confirmation mail is queued by the caller once the lead has been inserted.
            if (command.IsDoubleOptIn == true)
            {
                lead.IsCampaignSubscribed = false;
            }
            return lead;
        }

        /// <summary>
        /// Loads the stored lead and overlays the command: blank text fields keep stored values,
        /// tags and addresses are merged, and the opt-in flag may change and queue a mail. Nothing
        /// is saved here.
        /// </summary>
        private async Task<ArcLead> UpdateArcLead(AddContactCommand command, string exsitingLeadId)
        {
            var lead = await _repository.GetTheLead(exsitingLeadId);

            // Salutation changes only when the trimmed input is non-empty and matches a stored
            // value case-insensitively; otherwise the existing one stays.
            if (!string.IsNullOrEmpty(command.Salutation.Trim()))
            {
                var salutations = await _repository.GetSalutations();
                var salutation = salutations.Find(x => x.Value.ToLower() == command.Salutation.ToLower().Trim());

                lead.Salutation = salutation == null ? lead.Salutation : salutation.Value;
            }

            // Blank names and a blank JoinedFrom keep their stored values, but MirrorFirstName is
            // always recomputed and becomes "zzzzzzz" when the first name is empty, even if a
            // stored first name is kept.
            lead.FirstName = string.IsNullOrEmpty(command.FirstName.Trim()) ? lead.FirstName : command.FirstName.Trim();
            lead.LastName = string.IsNullOrEmpty(command.LastName.Trim()) ? lead.LastName : command.LastName.Trim();
            lead.MirrorFirstName = string.IsNullOrEmpty(command.FirstName) ? "zzzzzzz" : command.FirstName.ToLower();
            lead.JoinedForm = string.IsNullOrEmpty(command.JoinedFrom.Trim()) ? lead.JoinedForm : command.JoinedFrom.Trim();

            // Tags are merged only when the command carries some; an empty or missing stored list
            // is replaced outright.
            if (command.MetaTags != null && command.MetaTags.Count() > 0)
            {
                if (lead.MetaTags == null || lead.MetaTags.Count() == 0)
                {
                    lead.MetaTags = command.MetaTags.ToArray();
                }
                else
                {
                    // Stored tags are rewritten lowercased and trimmed, then each new tag is
                    // appended, trimmed and in its own case, when its lowercase form is absent:
                    // stored ['VIP'] plus command ['Vip', ' News '] gives ['vip', 'News'].
                    List<string> currentMetatages = lead.MetaTags.ToList().Select(x => x.ToLower().Trim()).ToList();

                    foreach (var commandMetatag in command.MetaTags)
                    {
                        if (!currentMetatages.Contains(commandMetatag.ToLower().Trim()))
                        {
                            currentMetatages.Add(commandMetatag.Trim());
                        }
                    }

                    lead.MetaTags = currentMetatages.ToArray();
                }
            }

            // Builds the address and looks up the country as in CreateArcLead, but appends the new
            // address to any existing list.
            var countryInfo = await _repository.GetAllCountryInfo();
            if (!string.IsNullOrEmpty(command.AddressLine) || !string.IsNullOrWhiteSpace(command.Street) || !string.IsNullOrEmpty(command.City) || !string.IsNullOrWhiteSpace(command.State) || !string.IsNullOrWhiteSpace(command.PostalCode) || !string.IsNullOrWhiteSpace(command.Country))
            {
                if (lead.Addresses == null)
                {
                    lead.Addresses = new List<BaseAddress>();
                }

                BaseAddress address = new()
                {
                    ItemId = Guid.NewGuid().ToString(),
                    AddressLine = command.AddressLine?.Trim(),
                    Street = command.Street.Trim(),
                    State = command.State.Trim(),
                    City = command.City.Trim(),
                    PostalCode = command.PostalCode.Trim()
                };
                var addressCountry = new BaseCountry()
                {
                    Name = command.Country,
                    ShortCode = ""
                };
                if (!string.IsNullOrWhiteSpace(command.Country))
                {
                    var country = countryInfo.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower())).ToList();
                    if (country != null && country.Count > 0)
                    {
                        addressCountry.ShortCode = country.ElementAt(0).Code;
                    }
                }
                address.Country = addressCountry;

                // Adds the address only when no stored address matches it field by field, ignoring
                // case and the command's surrounding spaces; a fresh ItemId alone does not make an
                // address new.
                if (!lead.Addresses.Exists(x =>
                       (x.AddressLine ?? string.Empty).ToLower() == command.AddressLine.ToLower().Trim()
                       && x.Street.ToLower() == command.Street.ToLower().Trim()
                       && x.City.ToLower() == command.City.ToLower().Trim()
                       && x.State.ToLower() == command.State.ToLower().Trim()
                       && x.PostalCode.ToLower() == command.PostalCode.ToLower().Trim()
                       && x.Country.Name.ToLower() == command.Country.ToLower().Trim()))
                {
                    lead.Addresses.Add(address);
                }
            }

            // Uses the same formats and cutoff as on creation, but a date that fails them leaves
            // the stored DateOfBirth and MonthOfBirth unchanged.
            if (!string.IsNullOrWhiteSpace(command.DateOfBirth))
            {
                try
                {
                    var dateFragments = command.DateOfBirth.Trim().Split('/');
                    if (
                            dateFragments.Length == 3
                            && DateTime.TryParseExact(command.DateOfBirth.Trim(), new[] { "d/M/yyyy", "d/M/yy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate)
                            && DateTime.Compare(parsedDate, DateTime.Now.AddDays(-1)) <= 0
                    )
                    {
                        lead.DateOfBirth = parsedDate;
                        lead.MonthOfBirth = this.monthsOfBirth.TryGetValue(dateFragments[1].Trim(), out string month) ? month : "";
                    }
                }
                catch (Exception exception)
                {
                    _logger.LogError("Incorrect Date of Birth Provided - Date of Birth - " + command.DateOfBirth + " - Error: " + exception.StackTrace);
                }
            }

            // On a change, subscription takes the old opt-in value: false to true makes
            // IsCampaignSubscribed false, and true to false makes it true. Only a change to true
            // queues a mail, and only if the stored Email, which this method never changes, is
            // present.
            if (lead.IsDoubleOptIn != command.IsDoubleOptIn)
            {
                lead.IsCampaignSubscribed = lead.IsDoubleOptIn;
                lead.IsDoubleOptIn = command.IsDoubleOptIn;
                if (lead.IsDoubleOptIn == true && !string.IsNullOrEmpty(lead.Email))
                {
                    this.SendDoubleOptInMail(lead.ItemId, "ArcLeads");
                }
            }

            return lead;
        }
    }
}
