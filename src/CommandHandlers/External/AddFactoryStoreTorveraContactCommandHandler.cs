/*
 * Records a contact and its order arriving from an outside store. A validated command first
 * matches an unsubscribed or deleted lead by email and phone; failing that, it matches an active
 * lead. The matched lead is merged with the command, or a new lead is built. The lead, one order
 * and one item per product are then written through IExternalRepository. CreateTorveraLead and
 * UpdateTorveraLead both return the same (lead, order, items) triple, which HandleAsync saves in
 * that order, so the order and items carry the lead's ItemId as CustomerId.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.External
{
    /// <summary>
    /// Command handler for AddFactoryStoreTorveraContactCommand; Handle blocks on HandleAsync,
    /// which holds all the logic.
    /// </summary>
    public class AddFactoryStoreTorveraContactCommandHandler : ICommandHandler<AddFactoryStoreTorveraContactCommand, CommandResponse>
    {
        private readonly AddFactoryStoreTorveraContactCommandValidator _validator;
        private readonly ILogger<AddFactoryStoreTorveraContactCommandHandler> _logger;
        private readonly IExternalRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        /// <summary>
        /// Suffix appended to the "countrymanager_" and "siteeditor_" role names in every
        /// permission array built here, so leads, orders and items share one set of store-scoped
        /// roles.
        /// </summary>
        private readonly string OrderStoreId = "78ff2a5d84c047c38f654fe73fb8058b";
        /// <summary>
        /// Shop value given to new leads when the command's Shop is null or empty; updates keep the
        /// lead's existing Shop instead.
        /// </summary>
        private readonly string Shop = "Switzerland";
        private readonly CheckDuplicateLeadService checkDuplicateLeadService;

        /// <summary>
        /// Maps a two-digit month string to a three-letter name for MonthOfBirth; only zero-padded
        /// keys match, so "5" finds nothing while "05" gives "May".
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

        /// <summary>
        /// Dependencies come in through the constructor; the security context provider is queried
        /// at build time for organization, user, tenant and language rather than being cached.
        /// </summary>
        public AddFactoryStoreTorveraContactCommandHandler(
            AddFactoryStoreTorveraContactCommandValidator validator,
            ILogger<AddFactoryStoreTorveraContactCommandHandler> logger,
            IExternalRepository repository,
            ISecurityContextProvider securityContextProvider,
            CheckDuplicateLeadService checkDuplicateLeadService
        )
        {
            _validator = validator;
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
            this.checkDuplicateLeadService = checkDuplicateLeadService;
        }

        /// <summary>
        /// Synchronous entry point that blocks the calling thread until HandleAsync finishes and
        /// returns its response unchanged.
        /// </summary>
        public CommandResponse Handle(AddFactoryStoreTorveraContactCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Order of checks matters: the unsubscribed or deleted store is searched before the active
        /// store, so a contact found there is revived in that store and no active lead is created
        /// or touched for it.
        /// </summary>
        public async Task<CommandResponse> HandleAsync(AddFactoryStoreTorveraContactCommand command)
        {
            // Logs the whole serialized command, including email, phone and addresses, before
            // validation runs.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)}");
            // An invalid command returns at once with the validation result, and nothing is read
            // or written.
            ValidationResult validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }
            // Both duplicate searches are keyed only on email and phone; names and addresses play
            // no part in matching.
            CheckDuplicateLeadCommand duplicateCommand = new()
            {
                Email = command.Email,
                Phone = command.Phone
            };
            // A null or empty id means no unsubscribed or deleted lead matched.
            var unsubscribedLeadId = await checkDuplicateLeadService.CheckUnsubscribedDeletedTorveraDuplicate(duplicateCommand);

            if (!string.IsNullOrEmpty(unsubscribedLeadId))
            {
                var unsubscribedLead = await _repository.GetTorveraUnsubscribedDeletedLeadById(unsubscribedLeadId);
                // Serializing and deserializing with Json.NET copies the stored record into a
                // TorveraLead by matching property names, so UpdateTorveraLead can merge it;
                // properties missing on TorveraLead are dropped.
                var convertedLead = JsonConvert.DeserializeObject<TorveraLead>(JsonConvert.SerializeObject(unsubscribedLead));
                // Double opt-in is cleared on a revived lead whatever the command's IsDoubleOptIn
                // says.
                convertedLead.IsDoubleOptIn = false;
                // The lead goes through the same merge as an active duplicate and also yields a
                // fresh order and items for this command.
                var (unsubscribedLeadUpdate, unsubscribedLeadOrderUpdate, unsubscribedLeadItemsUpdate) = await UpdateTorveraLead(command, convertedLead);
                // Converts the merged lead back to the unsubscribed/deleted type the same way, so
                // it is written to the store it was read from.
                unsubscribedLead = JsonConvert.DeserializeObject<TorveraUnsubscribedDeletedLead>(JsonConvert.SerializeObject(unsubscribedLeadUpdate));
                await _repository.UpdateTorveraUnsubscribedDeletedLead(unsubscribedLead);
                await _repository.UpsertTorveraOrder(unsubscribedLeadOrderUpdate);
                await _repository.UpsertTorveraItems(unsubscribedLeadItemsUpdate);
                // This path returns a default CommandResponse, not the Accepted response with the
                // success message given below.
                return new CommandResponse();
            }

            // Searched only when no unsubscribed or deleted match exists; an empty result leads to
            // a new lead.
            var duplicateLeadId = await checkDuplicateLeadService.CheckTorveraDuplicate(duplicateCommand);

            TorveraLead finalLead;
            TorveraOrder order;
            List<TorveraItem> items;
            if (string.IsNullOrEmpty(duplicateLeadId))
            {
                (finalLead, order, items) = await CreateTorveraLead(command);
            }
            else
            {
                // The stored customer is loaded by the matched id and merged in place; its ItemId
                // is kept, so the order below links to the existing customer.
                var lead = await _repository.GetTorveraCustomer(duplicateLeadId);
                (finalLead, order, items) = await UpdateTorveraLead(command, lead);
            }

            // Lead, order and items are upserted one after another with no wrapping transaction,
            // so a failure part-way leaves the earlier writes in place.
            await _repository.UpsertTorveraLead(finalLead);
            await _repository.UpsertTorveraOrder(order);
            await _repository.UpsertTorveraItems(items);

            // Success is reported as HTTP 202 with the message carried in ExternalError.
            return new CommandResponse()
            {
                HttpStatusCode = HttpStatusCode.Accepted,
                ExternalError = "Successfully added a new contact"
            };
        }

        /// <summary>
        /// Builds a new lead from the command with fresh Guid ids, then an order and items tied to
        /// that lead; nothing is saved here, since HandleAsync does the writes.
        /// </summary>
        private async Task<(TorveraLead lead, TorveraOrder order, List<TorveraItem>)> CreateTorveraLead(AddFactoryStoreTorveraContactCommand command)
        {
            // Both ItemId and ProposedUserId are new Guids; MirrorFirstName is the lowercased
            // first name, or the fixed string "zzzzzzz" when the first name is blank.
            var lead = new TorveraLead
            {
                ItemId = Guid.NewGuid().ToString(),
                ProposedUserId = Guid.NewGuid().ToString(),
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                MirrorFirstName = string.IsNullOrWhiteSpace(command.FirstName) ? "zzzzzzz" : command.FirstName.ToLower(),
                Tags = new string[] { "Is-A-Torvera-Lead", "Is-A-Factory-Store-Lead" },
                MetaTags = Array.Empty<string>(),
                LeadType = Array.Empty<string>(),
                Language = "en-US",
                UnSubscriptionDate = DateTime.UtcNow,
                LastUpdateDate = DateTime.UtcNow,
                CreateDate = DateTime.UtcNow,
                CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                IsDoubleOptIn = command.IsDoubleOptIn,
                IsCampaignSubscribed = false,
                Salutation = command.Salutation.Trim(),
                FirstName = command.FirstName.Trim(),
                LastName = command.LastName.Trim(),
                JoinedForm = command.JoinedFrom.Trim(),
                RolesAllowedToRead = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                IdsAllowedToRead = Array.Empty<string>(),
                RolesAllowedToWrite = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                IdsAllowedToWrite = null,
                RolesAllowedToUpdate = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                IdsAllowedToUpdate = Array.Empty<string>(),
                RolesAllowedToDelete = Array.Empty<string>(),
                IdsAllowedToDelete = Array.Empty<string>(),
                Nationality = new List<BaseNationality>(),
                Shop = string.IsNullOrEmpty(command.Shop) ? Shop : command.Shop.Trim(),
            };

            // Union keeps the two default tags first, appends the command's tags and drops exact
            // duplicates; the comparison is case-sensitive, so "vip" and "VIP" both survive.
            if (command.Tags != null)
            {
                lead.Tags = lead.Tags.Union(command.Tags).ToArray();
            }

            // Phone is stored trimmed both as the single PhoneDetail entry and as the lead's
            // primary Phone.
            if (!string.IsNullOrWhiteSpace(command.Phone))
            {
                PhoneDetail pd = new()
                {
                    Phone = command.Phone.Trim()
                };
                lead.PhoneNumbers = new List<PhoneDetail> { pd };
                lead.Phone = command.Phone.Trim();
            }

            // Email is trimmed and lowercased both in the list and in the primary field, so later
            // case-insensitive matching finds it.
            if (!string.IsNullOrWhiteSpace(command.Email))
            {
                EmailDetail ed = new()
                {
                    Email = command.Email.Trim().ToLower()
                };
                lead.Emails = new List<EmailDetail> { ed };
                lead.Email = command.Email.Trim().ToLower();
            }
            // The country list is fetched once and used for both the billing and the shipping
            // country lookups.
            var countries = await _repository.GetAllCountryInfo();
            // The block runs if any billing field has content; once inside, every billing part is
            // trimmed.
            if (!string.IsNullOrEmpty(command.BillingAddressLine)
                || !string.IsNullOrWhiteSpace(command.BillingStreet)
                || !string.IsNullOrEmpty(command.BillingCity)
                || !string.IsNullOrWhiteSpace(command.BillingState)
                || !string.IsNullOrWhiteSpace(command.BillingPostalCode)
                || !string.IsNullOrWhiteSpace(command.BillingCountry))
            {
                lead.Addresses = new List<BaseAddress>();
                var address = new BaseAddress();

                // A new Guid serves as the address key, and BillingLocation stores that key to
                // point at this entry in Addresses.
                address.Type = Guid.NewGuid().ToString();
                address.AddressLine = command.BillingAddressLine.Trim();
                address.Street = command.BillingStreet.Trim();
                address.State = command.BillingState.Trim();
                address.City = command.BillingCity.Trim();
                address.PostalCode = command.BillingPostalCode.Trim();
                var addressCountry = new BaseCountry();
                addressCountry.Name = command.BillingCountry;
                addressCountry.ShortCode = "";

                if (!string.IsNullOrWhiteSpace(command.BillingCountry))
                {
                    // Country names match case-insensitively and the first match's Code becomes
                    // ShortCode; with no match ShortCode stays empty and Name keeps the command's
                    // text untrimmed.
                    List<CountryInfo> matchedCountry = countries.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower()))?.ToList();
                    if (matchedCountry != null && matchedCountry.Count > 0)
                    {
                        addressCountry.ShortCode = matchedCountry.ElementAt(0).Code;
                    }
                }

                address.Country = addressCountry;
                lead.Addresses.Add(address);
                // On create, the billing address is always added, and it is the first entry in
                // Addresses.
                lead.BillingLocation = address.Type;
            }


            // Shipping is handled like billing, but Addresses is only created if billing did not
            // already create it, so both addresses share one list.
            if (!string.IsNullOrEmpty(command.ShippingAddressLine)
                || !string.IsNullOrWhiteSpace(command.ShippingStreet)
                || !string.IsNullOrEmpty(command.ShippingCity)
                || !string.IsNullOrWhiteSpace(command.ShippingState)
                || !string.IsNullOrWhiteSpace(command.ShippingPostalCode)
                || !string.IsNullOrWhiteSpace(command.ShippingCountry))
            {
                // Null-coalescing assignment keeps an existing billing entry in the list instead
                // of replacing it.
                lead.Addresses ??= new List<BaseAddress>();
                var address = new BaseAddress();

                address.Type = Guid.NewGuid().ToString();
                address.AddressLine = command.ShippingAddressLine.Trim();
                address.Street = command.ShippingStreet.Trim();
                address.State = command.ShippingState.Trim();
                address.City = command.ShippingCity.Trim();
                address.PostalCode = command.ShippingPostalCode.Trim();
                var addressCountry = new BaseCountry();
                addressCountry.Name = command.ShippingCountry;
                addressCountry.ShortCode = "";

                if (!string.IsNullOrWhiteSpace(command.ShippingCountry))
                {
                    List<CountryInfo> matchedCountry = countries.Where(x => x.Name.ToLower().Equals(addressCountry.Name.ToLower()))?.ToList();
                    if (matchedCountry != null && matchedCountry.Count > 0)
                    {
                        addressCountry.ShortCode = matchedCountry.ElementAt(0).Code;
                    }
                }

                address.Country = addressCountry;
                lead.Addresses.Add(address);
                lead.ShippingLocation = address.Type;
            }

            // The date of birth is expected as day/month/year separated by "/"; any parse
            // exception is logged and the lead is saved without a date of birth.
            if (!string.IsNullOrWhiteSpace(command.DateOfBirth))
            {
                try
                {
                    // Example: "25/12/1990" splits into ["25","12","1990"] and is rebuilt below as
                    // "12/25/1990".
                    var parts = command.DateOfBirth.Trim().Split("/");
                    // Flag stays true unless all three checks in the next condition pass, and then
                    // selects the fallback date.
                    bool Flag = true;

                    // Needs exactly three parts, a successful parse of the month-first string
                    // under the current culture, and a date no later than this moment yesterday; a
                    // birth date of today is rejected.
                    if (parts.Length == 3
                        && DateTime.TryParse((parts[1] + "/" + parts[0] + "/" + parts[2]).Trim(),
                        out DateTime dateOfBirth)
                        && DateTime.Compare(dateOfBirth, DateTime.Now.AddDays(-1)) <= 0
                        )
                    {
                        lead.DateOfBirth = dateOfBirth;
                        Flag = false;
                        // The month name comes from the raw month part, so "12" gives "Dec", while
                        // a parsed "5" leaves MonthOfBirth empty.
                        lead.MonthOfBirth = monthsOfBirth.TryGetValue(parts[1].Trim(), out string monthOfBirth) ? monthOfBirth : "";
                    }


                    // Reached when the text has the wrong shape, fails to parse, or lies in the
                    // future.
                    if (Flag == true)
                    {
                        // On create, a date of birth that fails the checks is stored as this fixed
                        // year-one value rather than being left unset.
                        lead.DateOfBirth = DateTime.Parse("0001-01-01T00:00:00Z");


                    }


                }
                catch (Exception ex)
                {
                    // Only the stack trace and the raw input are logged, and the exception is not
                    // rethrown.
                    _logger.LogError($"Incorrect Date of Birth Provided - Date of Birth - {command.DateOfBirth}" + $" - Error: " + $"{ex.StackTrace}");
                }
            }

            // If command.Date fails to parse, the order's CreateDate becomes default(DateTime).
            DateTime.TryParse(command.Date, out DateTime date);
            // The order id is derived from the external OrderId through GuidConverter.Int2Guid,
            // while ExternalId keeps the raw value; CustomerId links the order to the lead built
            // above.
            var order = new TorveraOrder
            {
                ItemId = DomainServices.GuidConverter.Int2Guid(command.OrderId),
                ExternalId = command.OrderId,
                CustomerId = lead.ItemId,
                Tags = new string[] { "Is-A-Factory-Store-Order" },
                CreateDate = date,
                CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                LastUpdateDate = DateTime.UtcNow,
                LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                TotalValue = command.TotalValue,
                Currency = command.Currency,
                Language = _securityContextProvider.GetSecurityContext().Language,
                RolesAllowedToRead = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                IdsAllowedToRead = Array.Empty<string>(),
                RolesAllowedToWrite = null,
                IdsAllowedToWrite = null,
                RolesAllowedToUpdate = Array.Empty<string>(),
                IdsAllowedToUpdate = Array.Empty<string>(),
                RolesAllowedToDelete = Array.Empty<string>(),
                IdsAllowedToDelete = Array.Empty<string>()
            };

            // Each product gets its own TorveraItem with a new Guid ItemId, linked to the order by
            // OrderId and to the customer by CustomerId; command.Products must be non-null for the
            // loop.
            var items = new List<TorveraItem>();
            foreach (var product in command.Products)
            {
                var item = new TorveraItem
                {
                    TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                    QuantityOrdered = product.Quantity,
                    ProductId = product.ProductId,
                    Price = product.UnitPrice,
                    OrderId = order.ItemId,
                    Name = product.ProductName,
                    LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                    Language = _securityContextProvider.GetSecurityContext().Language,
                    ItemId = Guid.NewGuid().ToString(),
                    ExternalId = product.ProductId,
                    DiscountAmount = product.Discount,
                    CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                    CustomerId = order.CustomerId,
                    Tags = new string[] { "IS-A-FACTORY-STORE-PRODUCT" },
                    RolesAllowedToRead = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                    IdsAllowedToRead = Array.Empty<string>(),
                    RolesAllowedToWrite = null,
                    IdsAllowedToWrite = null,
                    RolesAllowedToUpdate = Array.Empty<string>(),
                    IdsAllowedToUpdate = Array.Empty<string>(),
                    RolesAllowedToDelete = Array.Empty<string>(),
                    IdsAllowedToDelete = Array.Empty<string>()
                };
                items.Add(item);
            }
            // The tuple is returned unsaved, and HandleAsync writes the lead first, then the
            // order, then the items.
            return (lead, order, items);
        }

        /// <summary>
        /// Merges the command into an existing lead: non-empty scalar fields overwrite, while tags,
        /// phones, emails and addresses are appended only when not already present. It then builds
        /// the order and items exactly as on create.
        /// </summary>
        private async Task<(TorveraLead lead, TorveraOrder order, List<TorveraItem> items)> UpdateTorveraLead(AddFactoryStoreTorveraContactCommand command, TorveraLead lead)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For lead - {JsonConvert.SerializeObject(lead.ItemId)} - For command - {JsonConvert.SerializeObject(command)}");

            // Each name field is replaced only when the trimmed command value is non-empty; a
            // blank value keeps the stored one. The command strings must be non-null because Trim
            // is called on them.
            lead.Salutation = string.IsNullOrEmpty(command.Salutation.Trim()) ? lead.Salutation : command.Salutation.Trim();
            lead.FirstName = string.IsNullOrEmpty(command.FirstName.Trim()) ? lead.FirstName : command.FirstName.Trim();
            // Recomputed from the merged first name, so an existing first name keeps its lowercase
            // mirror even when the command omits it.
            lead.MirrorFirstName = string.IsNullOrWhiteSpace(lead.FirstName) ? "zzzzzzz" : lead.FirstName.ToLower();
            lead.LastName = string.IsNullOrEmpty(command.LastName.Trim()) ? lead.LastName : command.LastName.Trim();
            lead.JoinedForm = string.IsNullOrEmpty(command.JoinedFrom.Trim()) ? lead.JoinedForm : command.JoinedFrom.Trim();
            // Unlike create, the default shop is not applied; a null or empty command Shop keeps
            // the lead's Shop.
            lead.Shop = string.IsNullOrEmpty(command.Shop) ? lead.Shop : command.Shop.Trim();

            // Tags, PhoneNumbers, Emails and Addresses may be null on stored leads, so each is set
            // to an empty collection before it is searched or appended to.
            if (lead.Tags is null)
            {
                lead.Tags = Array.Empty<string>();
            }
            // Ensures the factory-store marker tag; "Is-A-Torvera-Lead" is not added on this path.
            if (!lead.Tags.Contains("Is-A-Factory-Store-Lead"))
            {
                lead.Tags = lead.Tags.Append("Is-A-Factory-Store-Lead").ToArray();
            }
            // Tags are compared trimmed and case-insensitively against the current tags, rebuilt
            // on each pass, so repeats inside the command are also skipped. Example: existing
            // ["VIP"] with command ["vip ", "New"] adds only "New".
            if (command.Tags != null)
            {
                foreach (var tag in command.Tags)
                {
                    var contactTags = Array.Empty<string>();
                    if (lead.Tags.Any())
                    {
                        contactTags = lead.Tags.Select(x => x.Trim().ToLower()).ToArray();
                    }
                    if (!contactTags.Contains(tag.Trim().ToLower()))
                    {
                        lead.Tags = lead.Tags.Append(tag.Trim()).ToArray();
                    }
                }
            }

            // A phone is added to PhoneNumbers only when no entry equals the trimmed value
            // exactly, and it always becomes the primary Phone.
            if (lead.PhoneNumbers is null)
            {
                lead.PhoneNumbers = new List<PhoneDetail>();
            }
            if (!string.IsNullOrWhiteSpace(command.Phone))
            {
                if (lead.PhoneNumbers.Find(x => x.Phone == command.Phone.Trim()) == null)
                {
                    PhoneDetail pd = new()
                    {
                        Phone = command.Phone.Trim()
                    };
                    lead.PhoneNumbers.Add(pd);
                }
                lead.Phone = command.Phone.Trim();
            }

            if (lead.Emails is null)
            {
                lead.Emails = new List<EmailDetail>();
            }
            if (!string.IsNullOrWhiteSpace(command.Email))
            {
                // Emails are matched case-insensitively with the command value trimmed; new
                // entries are stored lowercased.
                if (lead.Emails.Find(x => x.Email.ToLower() == command.Email.ToLower().Trim()) == null)
                {
                    EmailDetail ed = new()
                    {
                        Email = command.Email.ToLower().Trim()
                    };
                    lead.Emails.Add(ed);
                }
                // The primary Email keeps the command's casing after trimming, unlike the
                // lowercased list entry and the create path.
                lead.Email = command.Email.Trim();
            }

            // The billing block runs if any billing field is non-empty; unlike create, no country
            // short code is looked up, so ShortCode stays empty.
            if (!string.IsNullOrEmpty(command.BillingAddressLine)
                || !string.IsNullOrEmpty(command.BillingStreet)
                || !string.IsNullOrEmpty(command.BillingCity)
                || !string.IsNullOrEmpty(command.BillingState)
                || !string.IsNullOrEmpty(command.BillingCountry)
                || !string.IsNullOrEmpty(command.BillingPostalCode))
            {
                var address = new BaseAddress();

                address.Type = Guid.NewGuid().ToString();
                address.AddressLine = command.BillingAddressLine.Trim();
                address.Street = command.BillingStreet.Trim();
                address.City = command.BillingCity.Trim();
                address.State = command.BillingState.Trim();
                address.PostalCode = command.BillingPostalCode.Trim();
                var addressCountry = new BaseCountry();
                addressCountry.Name = command.BillingCountry;
                addressCountry.ShortCode = "";
                address.Country = addressCountry;

                if (lead.Addresses is null)
                {
                    lead.Addresses = new List<BaseAddress>();
                }
                // Duplicates are found by Street, State, PostalCode and Country.Name; AddressLine
                // and City are not compared. On a match nothing is added and BillingLocation keeps
                // pointing at its previous address.
                if (lead.Addresses.Find(x =>
                    x.Street == address.Street
                    && x.State == address.State
                    && x.PostalCode == address.PostalCode
                    && x.Country.Name == address.Country.Name) == null)
                {
                    lead.Addresses.Add(address);
                    lead.BillingLocation = address.Type;
                }

            }

            // Shipping mirrors billing: it is added only when no stored address matches on the
            // same four fields, and only then does ShippingLocation move to the new key.
            if (!string.IsNullOrEmpty(command.ShippingAddressLine)
                || !string.IsNullOrEmpty(command.ShippingStreet)
                || !string.IsNullOrEmpty(command.ShippingCity)
                || !string.IsNullOrEmpty(command.ShippingState)
                || !string.IsNullOrEmpty(command.ShippingCountry)
                || !string.IsNullOrEmpty(command.ShippingPostalCode))
            {
                var address = new BaseAddress();

                address.Type = Guid.NewGuid().ToString();
                address.AddressLine = command.ShippingAddressLine.Trim();
                address.Street = command.ShippingStreet.Trim();
                address.City = command.ShippingCity.Trim();
                address.State = command.ShippingState.Trim();
                address.PostalCode = command.ShippingPostalCode.Trim();
                var addressCountry = new BaseCountry();
                addressCountry.Name = command.ShippingCountry;
                addressCountry.ShortCode = "";
                address.Country = addressCountry;

                if (lead.Addresses is null)
                {
                    lead.Addresses = new List<BaseAddress>();
                }
                if (lead.Addresses.Find(x => x.Street == address.Street && x.State == address.State && x.PostalCode == address.PostalCode && x.Country.Name == address.Country.Name) == null)
                {
                    lead.Addresses.Add(address);
                    lead.ShippingLocation = address.Type;
                }

            }

            // Same day/month/year parsing as create, but a value that fails the checks leaves the
            // stored DateOfBirth and MonthOfBirth unchanged instead of writing the year-one date.
            if (!string.IsNullOrWhiteSpace(command.DateOfBirth))
            {
                try
                {
                    var parts = command.DateOfBirth.Trim().Split("/");
                    if (parts.Length==3
                        && DateTime.TryParse((parts[1] + "/" + parts[0] + "/" + parts[2]).Trim(),
                        out DateTime dateOfBirth)
                        && DateTime.Compare(dateOfBirth, DateTime.Now.AddDays(-1)) <= 0
                        )
                    {
                        lead.DateOfBirth = dateOfBirth;
                        lead.MonthOfBirth = monthsOfBirth.TryGetValue(parts[1].Trim(), out string monthOfBirth) ? monthOfBirth : "";
                    }

                }
                catch (Exception ex)
                {
                    _logger.LogError($"Incorrect Date of Birth Provided - Date of Birth - {command.DateOfBirth}" + $" - Error: " + $"{ex.StackTrace}");
                }
            }


            // Built exactly as on create; CustomerId is the existing lead's ItemId, so repeat
            // purchases attach to the same customer.
            DateTime.TryParse(command.Date, out DateTime date);
            var order = new TorveraOrder
            {
                ItemId = DomainServices.GuidConverter.Int2Guid(command.OrderId),
                ExternalId = command.OrderId,
                CustomerId = lead.ItemId,
                Tags = new string[] { "Is-A-Factory-Store-Order" },
                CreateDate = date,
                CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                LastUpdateDate = DateTime.UtcNow,
                LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                TotalValue = command.TotalValue,
                Currency = command.Currency,
                Language = _securityContextProvider.GetSecurityContext().Language,
                RolesAllowedToRead = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                IdsAllowedToRead = Array.Empty<string>(),
                RolesAllowedToWrite = null,
                IdsAllowedToWrite = null,
                RolesAllowedToUpdate = Array.Empty<string>(),
                IdsAllowedToUpdate = Array.Empty<string>(),
                RolesAllowedToDelete = Array.Empty<string>(),
                IdsAllowedToDelete = Array.Empty<string>()
            };

            var items = new List<TorveraItem>();

            // Items get new Guid ItemIds on every call, so each run produces new item records even
            // for the same OrderId.
            foreach (var product in command.Products)
            {
                var item = new TorveraItem
                {
                    TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                    QuantityOrdered = product.Quantity,
                    ProductId = product.ProductId,
                    Price = product.UnitPrice,
                    OrderId = order.ItemId,
                    Name = product.ProductName,
                    LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                    Language = _securityContextProvider.GetSecurityContext().Language,
                    ItemId = Guid.NewGuid().ToString(),
                    ExternalId = product.ProductId,
                    DiscountAmount = product.Discount,
                    CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                    CustomerId = order.CustomerId,
                    Tags = new string[] { "IS-A-FACTORY-STORE-PRODUCT" },
                    RolesAllowedToRead = new string[] { "admin", "countrymanager_" + OrderStoreId, "siteeditor_" + OrderStoreId },
                    IdsAllowedToRead = Array.Empty<string>(),
                    RolesAllowedToWrite = null,
                    IdsAllowedToWrite = null,
                    RolesAllowedToUpdate = Array.Empty<string>(),
                    IdsAllowedToUpdate = Array.Empty<string>(),
                    RolesAllowedToDelete = Array.Empty<string>(),
                    IdsAllowedToDelete = Array.Empty<string>()
                };
                items.Add(item);
            }
            // Returns the lead mutated in place plus the new order and items; the caller chooses
            // which store the lead is written to.
            return (lead, order, items);
        }
    }
}
