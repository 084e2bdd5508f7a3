/*
 * Turns a contact-form command into a lead record keyed by a GUID derived from the trimmed email,
 * then mirrors that lead to an external lead service. CreateTorveraLead looks the lead up by that
 * key and hands it to one of two methods. CreateNewLead fills every field on a fresh record.
 * UpdateExistingLead merges the submission into the stored record. Both end by upserting through
 * the request repository. If the resulting lead has any phone or email, CreateTorveraLead then
 * posts one Add or Edit contact as JSON to the configured LeadServiceUrl with a tenant-admin
 * bearer token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.BaseEntity.Extended;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices;

public class CreateContactForTorveraService
{
    private readonly IRequestRepository _requestRepository;
    private readonly ILogger<CreateContactForTorveraService> _logger;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly AccessTokenProvider tokenProvider;
    private readonly IConfiguration _configuration;
    private readonly IServiceClient _serviceClient;
    /// <summary>
    /// Assigned to each lead that CreateNewLead builds; the contact payload reads the lead's own
    /// OrganizationId, so existing leads send whatever value they were stored with.
    /// </summary>
    private const string OrganizationId = "bbf356e9-e145-4531-9bcb-ec6dfb37346a";

    /// <summary>
    /// Keyed by the first slash-separated segment of the date of birth, zero-padded, so
    /// "03/15/1990" yields "Mar" while "3/15/1990" finds no key and MonthOfBirth stays empty.
    /// </summary>
    private Dictionary<string, string> monthsOfBirth = new Dictionary<string, string>()
    {
        { "01", "Jan" }, { "02", "Feb" }, { "03", "Mar" }, { "04", "Apr" }, { "05", "May" }, { "06", "Jun" },
        { "07", "Jul" }, { "08", "Aug" }, { "09", "Sep" }, { "10", "Oct" }, { "11", "Nov" }, { "12", "Dec" }
    };

    /// <summary>
    /// Keyed by the raw StoreId string; the value is appended to the countrymanager_ and
    /// siteeditor_ read roles. An unknown StoreId makes TryGetValue set the out value to null, and
    /// the roles become the bare prefixes.
    /// </summary>
    private readonly Dictionary<string, string> StoreCountryIdMap =
        new Dictionary<string, string>
        {
            { "1", "5ae80195e4434c1595279d1ac6d03d9b" },
            { "2", "cc76b62cadce4b44ae2b7d7b01927cb5"},
            { "3", "46f1d8bd25f44522a40a0174c035336d"},
            { "4", "78ff2a5d84c047c38f654fe73fb8058b"},
            { "5", "982429d73bae4dc8b3d8eefe84e4fdc4"},
        };
    
    /// <summary>
    /// Supplies Shop for a StoreId, using the same keys as StoreCountryIdMap; a miss sets Shop to
    /// null because TryGetValue overwrites the empty-string initializer.
    /// </summary>
    private readonly Dictionary<string, string> StoreCountryNameMap =
        new Dictionary<string, string>
        {
            { "1", "Canada" },
            { "2", "United States"},
            { "3", "United Kingdom"},
            { "4", "Switzerland"},
            { "5", "Rest Of World"},
        };

    /// <summary>
    /// Maps the CreatedIn locale code to a store label for JoinedForm; the lookup is
    /// case-sensitive, so unlisted codes such as "de_de" or "EN_US" are stored exactly as sent.
    /// </summary>
    private readonly Dictionary<string, string> DefaultStoreNameMap =
        new Dictionary<string, string>
        {
            { "en_us", "Torvera US store" },
            { "sp_us", "Torvera US store"},
            { "fr_ca", "Torvera CA Store"},
            { "en_ca", "Torvera CA Store"},
            { "en_uk", "Torvera UK Store"},
            { "en_eu", "Torvera EU Store"},
            { "en_ch", "Torvera CH Store"},
            { "fr_ch", "Torvera CH Store"},
            { "de_ch", "Torvera CH Store"},
        };

    public CreateContactForTorveraService(IRequestRepository requestRepository, AccessTokenProvider tokenProvider, ILogger<CreateContactForTorveraService> logger, ISecurityContextProvider securityContextProvider, IConfiguration configuration, IServiceClient serviceClient)
    {
        _requestRepository = requestRepository;
        _logger = logger;
        _securityContextProvider = securityContextProvider;
        this.tokenProvider = tokenProvider;
        _configuration = configuration;
        _serviceClient = serviceClient;
    }

    /// <summary>
    /// Returns only the upsert result; the lead-service call afterwards is logged on failure and
    /// never changes the returned value, even when the upsert itself returned false. createContact
    /// remembers whether the record was new so the payload says Add rather than Edit.
    /// </summary>
    public async Task<bool> CreateTorveraLead(CreateContactForTorveraCommand command)
    {
        // A null result means no record exists under that key and selects the create path.
        var torveraLead = await _requestRepository.GetTorveraCustomer(GuidConverter.CreateFromEmail(command.Email.Trim()));

        bool createContact = false, success;

        if (torveraLead == null)
        {
            torveraLead = new TorveraLead();
            success = await CreateNewLead(torveraLead, command);
            createContact = true;
        }
        else
        {
            success = await UpdateExistingLead(torveraLead, command);
        }

        // A new lead always carries one email, so this check only skips the call for stored leads
        // whose phone and email lists are both null or empty.
        if ((torveraLead.PhoneNumbers != null && torveraLead.PhoneNumbers.Count > 0) ||
            (torveraLead.Emails != null && torveraLead.Emails.Count > 0))
        {
            var contactCommand = new
            {
                contacts = new[]
                {
                    new
                    {
                        // Only the first phone and first email are sent; after an update these are
                        // the oldest entries, because Union yields the stored items before the new
                        // one.
                        itemID = torveraLead.ItemId,
                        salutation = torveraLead.Salutation,
                        firstName = torveraLead.FirstName,
                        lastName = torveraLead.LastName,
                        displayName = torveraLead.DisplayName,
                        phoneNumber = torveraLead.PhoneNumbers != null && torveraLead.PhoneNumbers.Count > 0
                            ? torveraLead.PhoneNumbers.First().Phone
                            : "",
                        email = torveraLead.Emails != null && torveraLead.Emails.Count > 0
                            ? torveraLead.Emails.First().Email
                            : "",
                        isSingleOptIn = torveraLead.IsDoubleOptIn ? false : true,
                        organizationId = torveraLead.OrganizationId
                    }
                },
                operationType = createContact ? "Add" : "Edit",
                organizationId = torveraLead.OrganizationId
            };

            // The token is issued for the tenant admin of the caller's tenant, not for the calling
            // user; it is requested outside the try block, so an exception here propagates to the
            // caller.
            var token =
                await tokenProvider.CreateForTenantAdminAsync(_securityContextProvider.GetSecurityContext().TenantId);

            try
            {
                // The service URL is read from configuration on every call rather than cached.
                var request = new HttpRequestMessage(HttpMethod.Post,
                    _configuration.GetSection("ApiConfiguration:LeadServiceUrl").Value);
                request.Headers.Add("Authorization", $"bearer {token}");
                request.Content = new StringContent(JsonConvert.SerializeObject(contactCommand), Encoding.UTF8,
                    "application/json");
                var contactResult = await _serviceClient.SendToHttpAsync(request);

                // A non-success status is logged with the item id and status code but neither
                // throws nor alters the returned value.
                if (!contactResult.IsSuccessStatusCode)
                {
                    _logger.LogError(
                        $"Create Contact For Torvera - Contact Item ID: {torveraLead.ItemId} - Lead Service API call failed with status code: {contactResult.StatusCode}");
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged here, without the stack trace.
                _logger.LogError("Create Contact For Torvera - Lead Service API call - Exception: " + e.Message);
            }
        }

        return success;
    }

    /// <summary>
    /// Builds a complete record on the passed-in lead, assigning every field explicitly, and
    /// returns what UpsertTorveraCustomers reports. Fields the form does not supply get empty
    /// collections, empty strings or a parsed year-one date.
    /// </summary>
    public async Task<bool> CreateNewLead(TorveraLead torveraLead, CreateContactForTorveraCommand command)
    {
        torveraLead.Addresses = new List<BaseAddress>();

        // An address is added only when all four parts are non-blank after trimming; otherwise
        // Addresses remains an empty list.
        if (!string.IsNullOrEmpty(command.AddressLine.Trim()) && !string.IsNullOrEmpty(command.City.Trim()) &&
            !string.IsNullOrEmpty(command.PostalCode.Trim()) && !string.IsNullOrEmpty(command.Country.Trim()))
        {
            var address = new BaseAddress
            {
                AddressLine = string.IsNullOrEmpty(command.AddressLine.Trim())
                    ? string.Empty
                    : command.AddressLine.Trim(),
                City = string.IsNullOrEmpty(command.City.Trim()) ? string.Empty : command.City.Trim(),
                PostalCode = string.IsNullOrEmpty(command.PostalCode.Trim()) ? string.Empty : command.PostalCode.Trim(),
            };

            var country = new BaseCountry { Name = command.Country.Trim() };

            // Country names are matched case-insensitively against the repository's list, so
            // "united kingdom" matches an entry named "United Kingdom". The first match supplies
            // ShortCode; with no match ShortCode is empty while Name keeps the submitted text.
            var countryInfo = (await _requestRepository.GetAllCountryInfo()).Where(x =>
                    x.Name != null && x.Name.ToLower().Equals(country.Name.ToLower()))
                .ToList();

            country.ShortCode = countryInfo != null && countryInfo.Count > 0 ? countryInfo.ElementAt(0).Code : string.Empty;

            address.Country = country;

            torveraLead.Addresses.Add(address);
        }

        torveraLead.BillingLocation = string.Empty;

        // CompanyId holds the submitted company name as given, untrimmed and possibly empty.
        torveraLead.CompanyId = command.CompanyName;

        torveraLead.Coversations = new List<Coversation>();

        // A conversation is recorded only when a message was sent; a CreatedDate that fails to
        // parse leaves DateTime.MinValue, because TryParse writes the default on failure.
        if (!string.IsNullOrEmpty(command.Message))
        {
            var coversation = new Coversation();
            coversation.Subject = command.Subject;
            coversation.BodyText = command.Message;
            DateTime.TryParse(command.CreatedDate, out DateTime createdDate);
            coversation.DateTime = createdDate;

            torveraLead.Coversations.Add(coversation);
        }

        torveraLead.CreateDate = DateTime.UtcNow;
        torveraLead.CreatedBy = _securityContextProvider.GetSecurityContext().UserId;

        try
        {
            // A date is accepted only if it has three slash-separated parts, parses under the
            // current culture, and is no later than this moment yesterday; today's date is
            // therefore rejected and yesterday's accepted. With a month-first culture,
            // "03/15/1990" gives DateOfBirth 1990-03-15 and MonthOfBirth "Mar". A null DateOfBirth
            // throws at Split and reaches the catch, which has the same outcome as rejection plus
            // a log entry.
            string[] arrayOfDate = command.DateOfBirth.Trim().Split("/");
            if (!string.IsNullOrWhiteSpace(command.DateOfBirth) && arrayOfDate.Length == 3 &&
                DateTime.TryParse(command.DateOfBirth.Trim(), out DateTime actualDate))
            {
                if (DateTime.Compare(actualDate, DateTime.Now.AddDays(-1)) <= 0)
                {
                    torveraLead.DateOfBirth = actualDate;
                    torveraLead.MonthOfBirth = monthsOfBirth.TryGetValue(arrayOfDate[0].Trim(), out var monthOfBirth)
                        ? monthOfBirth
                        : string.Empty;
                }
                else
                {
                    torveraLead.MonthOfBirth = string.Empty;
                    torveraLead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");
                }
            }
            else
            {
                torveraLead.MonthOfBirth = string.Empty;
                torveraLead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");
            }
        }
        catch (Exception ex)
        {
            torveraLead.MonthOfBirth = string.Empty;
            torveraLead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");
            // Logs the raw input and the stack trace; ItemId has not yet been assigned by this
            // method at this point.
            _logger.LogError(
                $"Create Contact - Date of Birth Format Wrong - {command.DateOfBirth} - User ID - {torveraLead.ItemId} - Error: {ex.StackTrace}");
        }


        torveraLead.Educations = new List<Education>();

        // The trimmed email is the lead's only email and the same value that produces ItemId
        // below.
        torveraLead.Emails = new List<EmailDetail>();
        var emailDetail = new EmailDetail();
        emailDetail.Email = command.Email.Trim();

        torveraLead.Emails.Add(emailDetail);

        torveraLead.Employments = new List<Employment>();

        torveraLead.FamilyMembers = new List<BaseFamilyMember>();

        torveraLead.FirstName = string.IsNullOrEmpty(command.FirstName) ? string.Empty : command.FirstName;

        torveraLead.Identifications = new List<Identification>();

        torveraLead.IsCampaignSubscribed = false;

        torveraLead.IsDoubleOptIn = false;

        torveraLead.IsGuest = false;

        torveraLead.IsMarkedToDelete = false;

        // ItemId must use the same email derivation as the lookup in CreateTorveraLead, or repeated
        // submissions create new records.
        torveraLead.ItemId = GuidConverter.CreateFromEmail(command.Email.Trim());

        var joinedForm = string.Empty; 
        DefaultStoreNameMap.TryGetValue(command.CreatedIn, out joinedForm);
        torveraLead.JoinedForm = string.IsNullOrEmpty(joinedForm) ? command.CreatedIn : joinedForm;

        // Language comes from the caller's security context, not from the command.
        torveraLead.Language = _securityContextProvider.GetSecurityContext().Language;

        torveraLead.LastName = string.IsNullOrEmpty(command.LastName) ? string.Empty : command.LastName;

        torveraLead.LastUpdateDate = DateTime.UtcNow;

        torveraLead.LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId;

        torveraLead.LeadEventSummaries = new List<LeadEventSummary>();

        torveraLead.LeadType = new[] { "PROSPECT" };

        torveraLead.MaritalStatus = string.Empty;

        torveraLead.MarriedSince = DateTime.Parse("0001-01-01T00:00:00Z");

        torveraLead.MetaTags = new string[] { };

        // Falls back to "zzzzzzz" only for a null or empty first name; a whitespace-only name is
        // kept as sent.
        torveraLead.MirrorFirstName = string.IsNullOrEmpty(command.FirstName) ? "zzzzzzz" : command.FirstName;

        torveraLead.Nationality = new List<BaseNationality>();

        torveraLead.OrderFrequency = string.Empty;

        torveraLead.OrganizationId = OrganizationId;

        torveraLead.OtherDocuments = new List<OtherDocument>();

        torveraLead.PhoneNumbers = new List<PhoneDetail>();
        
        if (!string.IsNullOrEmpty(command.PhoneNumber))
        {
            var phoneDetail = new PhoneDetail();
            // A number longer than three characters that starts with "00" has that prefix replaced
            // by "+", so "0044123" becomes "+44123"; "001" and all other inputs are only trimmed.
            // The prefix check runs on the untrimmed text, so " 0044123" keeps its zeros.
            phoneDetail.Phone = command.PhoneNumber.Length > 3 && command.PhoneNumber.Substring(0, 2).Equals("00")
                ? ("+" + command.PhoneNumber.Substring(2)).Trim()
                : command.PhoneNumber.Trim();
            torveraLead.PhoneNumbers.Add(phoneDetail);
        }

        torveraLead.PreferredChoclateType = new string[] { };

        torveraLead.ProposedUserId = null;

        torveraLead.Salutation = command.Salutation;

        torveraLead.Sex = string.Empty;

        torveraLead.ShippingLocation = string.Empty;

        var shop = string.Empty;
        StoreCountryNameMap.TryGetValue(command.StoreId, out shop);
        torveraLead.Shop = shop;

        var storeId = 0;
        // A non-numeric StoreId stores 0 because TryParse writes zero on failure, while the raw
        // string is still used for the map lookups.
        int.TryParse(command.StoreId, out storeId);
        torveraLead.StoreId = storeId;

        torveraLead.Tags = new[] { "Is-A-Torvera-Lead" };

        torveraLead.TenantId = _securityContextProvider.GetSecurityContext().TenantId;

        torveraLead.Title = string.Empty;

        var websiteId = 0;
        // WebsiteId follows the same rule: anything that does not parse as an int becomes 0.
        int.TryParse(command.WebsiteId, out websiteId);
        torveraLead.WebsiteId = websiteId;

        var countryIdValue = string.Empty;
        // Read access goes to admin plus the country-manager and site-editor roles of the store's
        // country. Write permissions are left null while the other permission lists are empty
        // arrays.
        StoreCountryIdMap.TryGetValue(command.StoreId, out countryIdValue);
        torveraLead.RolesAllowedToRead = new[]
            { "admin", "countrymanager_" + countryIdValue, "siteeditor_" + countryIdValue };
        torveraLead.IdsAllowedToRead = new string[] { };
        torveraLead.RolesAllowedToWrite = null;
        torveraLead.IdsAllowedToWrite = null;
        torveraLead.RolesAllowedToUpdate = new string[] { };
        torveraLead.IdsAllowedToUpdate = new string[] { };
        torveraLead.RolesAllowedToDelete = new string[] { };
        torveraLead.IdsAllowedToDelete = new string[] { };

        return await _requestRepository.UpsertTorveraCustomers(torveraLead);
    }

    /// <summary>
    /// Merges the submission into the stored lead. Blank inputs keep the stored names, company and
    /// salutation, and list fields gain the new item through Union. Shop, StoreId, WebsiteId,
    /// JoinedForm, LeadType and Tags are overwritten from the command every time. Returns the
    /// upsert result.
    /// </summary>
    public async Task<bool> UpdateExistingLead(TorveraLead torveraLead, CreateContactForTorveraCommand command)
    {
        var newAddresses = new List<BaseAddress>();

        if (!string.IsNullOrEmpty(command.AddressLine.Trim()) && !string.IsNullOrEmpty(command.City.Trim()) &&
            !string.IsNullOrEmpty(command.PostalCode.Trim()) && !string.IsNullOrEmpty(command.Country.Trim()))
        {
            var address = new BaseAddress
            {
                AddressLine = string.IsNullOrEmpty(command.AddressLine.Trim())
                    ? string.Empty
                    : command.AddressLine.Trim(),
                City = string.IsNullOrEmpty(command.City.Trim()) ? string.Empty : command.City.Trim(),
                PostalCode = string.IsNullOrEmpty(command.PostalCode.Trim()) ? string.Empty : command.PostalCode.Trim()
            };

            var countryName = command.Country.Trim();

            var country = new BaseCountry { Name = countryName };

            var countryInfo = (await _requestRepository.GetAllCountryInfo()).Where(x =>
                    x.Name != null && x.Name.ToLower().Equals(country.Name.ToLower()))
                .ToList();

            country.ShortCode = countryInfo != null && countryInfo.Count > 0 ? countryInfo.ElementAt(0).Code : string.Empty;

            address.Country = country;

            newAddresses.Add(address);

            // Union keeps the stored addresses first and appends the new one unless it equals an
            // existing entry under BaseAddress's equality; duplicates already in the stored list
            // are dropped as well.
            torveraLead.Addresses = torveraLead.Addresses.Union(newAddresses).ToList();
        }

        // A company name that is blank after trimming keeps the stored CompanyId; otherwise the
        // untrimmed name replaces it.
        torveraLead.CompanyId = string.IsNullOrEmpty(command.CompanyName.Trim()) ? torveraLead.CompanyId : command.CompanyName;

        var newCoversations = new List<Coversation>();

        if (!string.IsNullOrEmpty(command.Message))
        {
            var coversation = new Coversation();
            coversation.Subject = command.Subject;
            coversation.BodyText = command.Message;
            DateTime.TryParse(command.CreatedDate, out DateTime createdDate);
            coversation.DateTime = createdDate;

            newCoversations.Add(coversation);
            // Appended through Union like addresses, so stored conversations come first.
            torveraLead.Coversations = torveraLead.Coversations.Union(newCoversations).ToList();
        }

        // Unlike CreateNewLead, a missing or rejected date leaves the stored DateOfBirth and
        // MonthOfBirth untouched; only a valid past date replaces them, and a parse exception is
        // just logged.
        if (!string.IsNullOrWhiteSpace(command.DateOfBirth))
        {
            try
            {
                string[] arrayOfDate = command.DateOfBirth.Trim().Split("/");
                if (arrayOfDate.Length == 3 &&
                    DateTime.TryParse(command.DateOfBirth.Trim(), out DateTime actualDate))
                {
                    if (DateTime.Compare(actualDate, DateTime.Now.AddDays(-1)) <= 0)
                    {
                        torveraLead.DateOfBirth = actualDate;
                        torveraLead.MonthOfBirth =
                            monthsOfBirth.TryGetValue(arrayOfDate[0].Trim(), out var monthOfBirth)
                                ? monthOfBirth
                                : "";
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    $"Create Contact - Date of Birth Format Wrong - {command.DateOfBirth} - User ID - {torveraLead.ItemId} - Error: {ex.StackTrace}");
            }
        }

        // A null or empty FirstName keeps the stored name, and the same rule applies to LastName
        // below.
        torveraLead.FirstName = string.IsNullOrEmpty(command.FirstName) ? torveraLead.FirstName : command.FirstName;

        var joinedForm = string.Empty; 
        DefaultStoreNameMap.TryGetValue(command.CreatedIn, out joinedForm);
        torveraLead.JoinedForm = string.IsNullOrEmpty(joinedForm) ? command.CreatedIn : joinedForm;

        torveraLead.LastName = string.IsNullOrEmpty(command.LastName) ? torveraLead.LastName : command.LastName;

        torveraLead.LastUpdateDate = DateTime.UtcNow;

        torveraLead.LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId;

        // Derived from the merged FirstName, so it follows the stored name when the command has
        // none.
        torveraLead.MirrorFirstName = string.IsNullOrEmpty(torveraLead.FirstName)
            ? "zzzzzzz"
            : torveraLead.FirstName;

        torveraLead.LeadType = new[] { "PROSPECT" };

        var newPhoneNumbers = new List<PhoneDetail>();
        if (!string.IsNullOrEmpty(command.PhoneNumber))
        {
            var phoneDetail = new PhoneDetail();
            phoneDetail.Phone = command.PhoneNumber.Length > 3 && command.PhoneNumber.Substring(0, 2).Equals("00")
                ? ("+" + command.PhoneNumber.Substring(2)).Trim()
                : command.PhoneNumber.Trim();

            newPhoneNumbers.Add(phoneDetail);
            // The normalised number is appended unless an equal PhoneDetail is already stored.
            torveraLead.PhoneNumbers = torveraLead.PhoneNumbers.Union(newPhoneNumbers).ToList();
        }

        // Emptiness is tested after trimming, but a non-blank salutation is stored untrimmed.
        torveraLead.Salutation =
            string.IsNullOrEmpty(command.Salutation.Trim()) ? torveraLead.Salutation : command.Salutation;

        // Unlike the name fields, these values are replaced even when the command's StoreId is
        // unknown; StoreId "9", for example, sets Shop to null and StoreId to 9.
        var shop = string.Empty;
        StoreCountryNameMap.TryGetValue(command.StoreId, out shop);
        torveraLead.Shop = shop;

        var storeId = 0;
        int.TryParse(command.StoreId, out storeId);
        torveraLead.StoreId = storeId;

        torveraLead.Tags = new[] { "Is-A-Torvera-Lead" };

        var websiteId = 0;
        int.TryParse(command.WebsiteId, out websiteId);
        torveraLead.WebsiteId = websiteId;

        var countryIdValue = string.Empty;
        StoreCountryIdMap.TryGetValue(command.StoreId, out countryIdValue);

        var accessRoles = new[] { "admin", "countrymanager_" + countryIdValue, "siteeditor_" + countryIdValue };
        // Read roles are only ever added, so a lead that changes store keeps the earlier country's
        // roles alongside the new ones.
        torveraLead.RolesAllowedToRead = torveraLead.RolesAllowedToRead.Union(accessRoles).ToArray();

        return await _requestRepository.UpsertTorveraCustomers(torveraLead);
    }
}
