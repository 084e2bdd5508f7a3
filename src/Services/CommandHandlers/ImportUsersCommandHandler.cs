/*
 * Imports users from an uploaded Excel workbook and creates or updates each listed user by
 * submitting commands, then writes each row's outcome back into the workbook. HandleAsync runs
 * Execute. Execute calls Extract to fetch the file and its stream with a tenant-admin token, then
 * Transform to pick the parser by extension, then Notify to publish the outcome event.
 * TransformExcel reads each data sheet row by row, checks availability and validation, and calls
 * Load, which builds the role list through CreateUserRoles before submitting a create or update
 * command. Per-row state passes between these methods through instance fields, so the calls depend
 * on this order within one instance.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.MailService.Services.Commands;
using DalsalixBlocks.Uam.Commands;
using Services.Validators;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static Dalsalix.Blocks.Business.Signature.Services.HelperServices.StorageHelper;
using ICommandHandler = DalsalixBlocks.Genesis.Framework.Infrastructure.ICommandHandler;

namespace Services.CommandHandlers
{
    /// <summary>
    /// The current import's context lives in mutable fields: the file, stream, workbook, current
    /// row's user, availability answer, flags and result text. An instance can therefore carry only
    /// one import at a time; overlapping Execute calls on one instance would overwrite each other's
    /// values.
    /// </summary>
    public class ImportUsersCommandHandler : ICommandHandler<ImportUsersCommand, bool>
    {
        private readonly ILogger<ImportUsersCommandHandler> _logger;
        private readonly IUAMRepository _repo;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _tokenProvider;
        private readonly StorageHelper _storageHelperService;
        private readonly EmailHelperService _emailHelper;
        private readonly EventPublisher _eventPublisher;
        private readonly CommandHandler _commandHandler;
        private readonly ImportUserDataValidator _importUserDataValidator;
        /// <summary>
        /// Copied from the security context in Extract. organizationId is also used to filter the
        /// caller's roles and to suffix every granted role, as in task_{organizationId}.
        /// </summary>
        private string tenantId;
        private string organizationId;
        /// <summary>
        /// Set by Execute; only its FileId is read, in Extract.
        /// </summary>
        private ImportUsersCommand Command;
        /// <summary>
        /// Source file content, set in Extract and handed to TransformExcel by Transform.
        /// </summary>
        private Stream Stream;
        private string FileName;
        private ImportUserData User;
        /// <summary>
        /// Availability answer for the row being processed. Load reads its UserId on the update
        /// path, so it must belong to the same row when Load runs.
        /// </summary>
        private Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays.UserOrgAvailablityResponse UserAvailability;
        /// <summary>
        /// Derived from UserAvailability in TransformExcel. createUser is set when IsAvailable and
        /// IsUserAvailable are both true, and updateUser when IsAvailable is true but
        /// IsUserAvailable is false. Both are false when the email is empty or IsAvailable is
        /// false.
        /// </summary>
        private bool createUser;
        private bool updateUser;
        /// <summary>
        /// Outcome text for the current row, set by Load or by TransformExcel; TransformExcel
        /// copies it into that row's result entry.
        /// </summary>
        private string Result;
        /// <summary>
        /// Parsed from Stream, annotated in place with result cells, then written out as the result
        /// file.
        /// </summary>
        IWorkbook Workbook;
        /// <summary>
        /// Header texts recognised in row 0 of each sheet, matched exactly (including case) after
        /// trimming. The order of this list is also the order in which CreateImportedEntity reads
        /// cells.
        /// </summary>
        List<string> ColumnNames = new List<string>()
        {
              "Salutation",

              "First Name",

              "Last Name",

              "Email",

              "Phone Number",

              "Language",

              "Role",

              "Feature(s)"
        };
        /// <summary>
        /// Maps each recognised header to the ImportUserData property that CreateImportedEntity
        /// sets by reflection, e.g. Phone Number to PhoneNumber. Every entry of ColumnNames needs a
        /// key here for that lookup.
        /// </summary>
        Dictionary<string, string> PropertiesToColumnMap = new Dictionary<string, string>()
              {
                { "Salutation", "Salutation" },

                { "First Name", "FirstName" },

                { "Last Name", "LastName" },

                { "Email", "Email" },

                { "Phone Number", "PhoneNumber" },

                { "Language", "Language" },

                { "Role", "Role" },

                { "Feature(s)", "Features" }
              };
        /// <summary>
        /// Turns the language name from the sheet into the locale key sent with a new user; any
        /// other text maps to null.
        /// </summary>
        Dictionary<string, string> LanguagesToKeyMap = new Dictionary<string, string>()
              {
                { "English", "en-US" },

                { "German", "de-DE" }
              };

        /// <summary>
        /// Maps labels from the Feature(s) cell to feature role names. GetUserFeatures looks them
        /// up exactly after trimming, so spelling and case in the sheet must match a key, and
        /// unknown labels are skipped.
        /// </summary>
        Dictionary<string, string> PropertiesToFeatureMap = new Dictionary<string, string>()
        {
            { "Personalization", "persona"},

            { "Personalization - Secret Key", "personasecret"},

            { "Personalization - Module", "personamodule" },

            { "Dalsalix Signature", "esig" },

            { "Dalsalix signature Simple", "esigsimple" },

            { "Dalsalix signature Advanced (EiDAS)", "esigadvance" },

            { "Dalsalix signature basic for bangladesh - Banglaphone", "esigbanglaphone" },

            { "Dalsalix signature block chain fantom", "esigblockchainfantom" },

            { "Dalsalix signature Advanced (ZertES)", "esigadvancedswisscom" },

            { "Dalsalix signature Qualified (ZertES)", "esigqualifiedswisscom" },

            { "Dalsalix signature basic for bangladesh - MangoCA", "esigmangoca" },

            { "Dalsalix signature Qualified (EiDAS)", "esigqualifiedswisscomeu"},

            { "esigssisignature", "esigssisignature" },

            { "Dalsalix signature Auto ident", "esigautoident" },

            { "Dalsalix signature video ident", "esigvideoident" },

            { "Dalsalix signature Selfie ident", "esigselfieident" },

            { "Dalsalix signature Advanced", "esigseliseadvanced" },

            { "Digital Signage", "signage" },

            { "Campaign", "campaign" },


            { "Campaign - Email Campaign", "campaignemail" },

            { "Campaign - SMS Campaign", "campaignsms" },

            { "Campaign - AB Testing", "campaignabtesting" },

            { "Campaign - Surveys", "campaignsurvey" },

            { "Calendar", "event" }, 


            { "Insights", "insight" },

            { "Insights - Contact Analytics", "insightlead" },

            { "Insights - Campaign Analytics", "insightcamp" },


            { "Contacts", "lead" },

            { "Contacts - Organization", "organ" },

            { "Contacts - Business Card Scanner", "businesscard" },


            { "User Access Management", "uam" },

            { "File Manager", "dms" },

            { "Sales", "buyingcenter" },

            { "Task", "task" },

            { "Language", "language" },

        };

        /// <summary>
        /// Maps a sub-feature role to the parent role that GetUserFeatures also grants, e.g.
        /// campaignsms to campaign. Entries that map a role to itself, such as insight, add
        /// nothing, because the parent must differ from the role.
        /// </summary>
        Dictionary<string, string> SubFeaturesToFeatureMap = new Dictionary<string, string>()
        {
            { "personasecret", "persona" },

            { "personamodule", "persona" },

            { "esigsimple", "esig" },

            { "esigadvance", "esig" },

            { "esigbanglaphone", "esig" },

            { "esigblockchainfantom", "esig" },

            { "esigadvancedswisscom", "esig" },

            { "esigqualifiedswisscom", "esig" },

            { "esigmangoca", "esig" },

            { "esigqualifiedswisscomeu", "esig" },

            { "esigssisignature", "esig" },

            { "esigautoident", "esig" },

            { "esigvideoident", "esig" },

            { "esigselfieident", "esig" },

            { "esigseliseadvanced", "esig" },

            { "campaignemail", "campaign" },

            { "campaignsms", "campaign" },

            { "campaignabtesting", "campaign" },

            { "campaignsurvey", "campaign" },


            { "insight", "insight" },

            { "insightlead", "insight" },

            { "insightcamp", "insight" },


            { "lead", "lead" },

            { "organ", "lead" },

            { "organmerge", "lead" },

            { "businesscard", "lead" }
        };

        public ImportUsersCommandHandler(ILogger<ImportUsersCommandHandler> logger,
                                         IUAMRepository repo,
                                         ISecurityContextProvider securityContextProvider,
                                         AccessTokenProvider tokenProvider,
                                         StorageHelper storageHelperService,
                                         EmailHelperService emailHelper,
                                         EventPublisher eventPublisher,
                                         CommandHandler commandHandler,
                                         ImportUserDataValidator importUserDataValidator)
        {
            _logger = logger;
            _repo = repo;
            _securityContextProvider = securityContextProvider;
            _tokenProvider = tokenProvider;
            _storageHelperService = storageHelperService;
            _emailHelper = emailHelper;
            _eventPublisher = eventPublisher;
            _commandHandler = commandHandler;
            _importUserDataValidator = importUserDataValidator;
        }

        /// <summary>
        /// Only FileId is copied from the incoming command into the command Execute works with.
        /// </summary>
        public async Task<bool> HandleAsync(ImportUsersCommand command)
        {
            return await Execute(new ImportUsersCommand
            {
                FileId = command.FileId
            });
        }

        /// <summary>
        /// Only the asynchronous path is supported.
        /// </summary>
        public bool Handle(ImportUsersCommand command)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Runs the import and then publishes the outcome, even when the import returned false. An
        /// exception thrown during the import skips the notification.
        /// </summary>
        public async Task<bool> Execute(ImportUsersCommand command)
        {
            Command = command;

            bool importSuccessful = await Extract();
            // The source FileId is passed along as the event's correlation ID.
            await Notify(importSuccessful, command.FileId);

            return importSuccessful;
        }

        /// <summary>
        /// Fetches metadata and content for Command.FileId. It returns false with a log entry when
        /// the ID, the file info, the content or the extension is missing; otherwise it hands over
        /// to Transform with the same token.
        /// </summary>
        public async Task<bool> Extract()
        {
            if (string.IsNullOrEmpty(Command.FileId))
            {
                _logger.LogError("Failed Users Import - Tenant : {TenantId} - Organization : {OrganizationId} - File ID is empty so cannot perform file extraction.", tenantId, organizationId);
                return false;
            }

            // The tenant and organization fields filled here are used by every later step and log
            // line.
            var securityContext = _securityContextProvider.GetSecurityContext();
            tenantId = securityContext.TenantId;
            organizationId = securityContext.OrganizationId;
            // One tenant-admin token serves both reading the source file and saving the result
            // file.
            var token = await _tokenProvider.CreateForTenantAdminAsync(securityContext.TenantId);

            // Only the first returned file info is used.
            var files = await _storageHelperService.GetFileInfosAsync(new string[] { Command.FileId }, token);
            if (files == null || files.Length == 0)
            {
                _logger.LogError("Failed Users Import - Tenant : {TenantId} - Organization : {OrganizationId} - No file info found for file id {FileId}", tenantId, organizationId, Command.FileId);
                return false;
            }

            var file = files.First();
            Stream = await _storageHelperService.GetFileStream(file, token);
            // Both Stream.Null and a zero-length stream count as no content.
            if (Stream == Stream.Null || Stream.Length == 0)
            {
                _logger.LogError("Failed Users Import - Tenant : {TenantId} - Organization : {OrganizationId} - No file content found for file id {FileId}", tenantId, organizationId, Command.FileId);
                return false;
            }

            FileName = file.Name;
            // A name ending in a dot yields an empty last segment and fails here. A name with no
            // dot passes this check, but Transform then returns false because the split has only
            // one part.
            if (string.IsNullOrEmpty(FileName.Split(".").LastOrDefault()))
            {
                _logger.LogError("Failed Users Import - Tenant : {TenantId} - Organization : {OrganizationId} - No file type found in metadata for file id {FileId}", tenantId, organizationId, Command.FileId);
                return false;
            }

            // The token is passed on for saving the result file.
            return await Transform(token);
        }

        /// <summary>
        /// Dispatches on the extension and runs the Excel transform. On success it stores the
        /// annotated workbook as a new file and emails it to the current user as an attachment. A
        /// failed transform returns false without saving or sending anything.
        /// </summary>
        public async Task<bool> Transform(string token)
        {
            string[] fileDetails = FileName.Split(".");

            // A name without a dot has no extension to dispatch on.
            if (fileDetails.Length < 2)
            {
                return false;
            }

            string fileExtension = fileDetails.LastOrDefault();
            Dictionary<string, object> result;

            // Matching is exact and case-sensitive, so a name ending in .XLSX falls to the default
            // branch. xls and xlsx share one transform because WorkbookFactory detects the format
            // from the content.
            switch (fileExtension)
            {
                default:
                    _logger.LogError("Provided file type '{FileExtension}' not supported for import! - Tenant : {TenantId} - Organization : {OrganizationId}", fileExtension, tenantId, organizationId);
                    return false;

                case "xls":
                    result = await TransformExcel(Stream);
                    break;

                case "xlsx":
                    result = await TransformExcel(Stream);
                    break;
            }

            // TransformExcel returns exactly a success flag and a result stream, so any other
            // shape counts as failure.
            if (result == null || result.Count != 2)
            {
                return false;
            }

            if (!(bool)result["success"])
            {
                return (bool)result["success"];
            }

            // The result file gets a fresh ID, which is also the email attachment reference.
            string fileId = System.Guid.NewGuid().ToString();

            // Only the last segment is dropped, so staff.march.xlsx becomes
            // staff.march_Import_Result.xlsx, keeping the original extension.
            var fileNameSection = fileDetails.ToList();
            fileNameSection.RemoveAt(fileDetails.Length - 1);
            string importResultFileName = string.Join(".", fileNameSection) + "_Import_Result." + fileExtension;

            var entityData = new Dictionary<string, object>();
            // The cast relies on TransformExcel storing a MemoryStream under resultStream; the
            // folder tag and the JSON array argument are passed to the storage helper as given.
            await _storageHelperService.SaveIntoStorage(
                (MemoryStream)result["resultStream"],
                fileId,
                importResultFileName,
                token,
                entityData,
                "USERS-EXCEL-IMPORTS",
                "[\"File\"]");

            // The mail goes to the importing user's email in their language, with their display
            // name and an extension such as .xlsx as template data.
            var securityContext = _securityContextProvider.GetSecurityContext();
            await _emailHelper.SendAsync(
                new SendMailToEmailCommand
                {
                    Attachments = new[] { fileId },
                    Bcc = System.Array.Empty<string>(),
                    Cc = System.Array.Empty<string>(),
                    ReplyTo = System.Array.Empty<string>(),
                    Language = securityContext.Language,
                    Purpose = "Users_Import",
                    To = new string[] { securityContext.Email },
                    DataContext = new Dictionary<string, string>()
                    {
                        { "DisplayName", securityContext.DisplayName },

                        { "FileType", "." + fileExtension }
                    }
                }, null);

            return (bool)result["success"];
        }

        /// <summary>
        /// Creates or updates one user from a cleaned payload and leaves the row outcome in Result.
        /// It returns false when a command reports errors or anything throws, and true otherwise.
        /// The update path reads UserAvailability.UserId, so it relies on TransformExcel having
        /// queried availability for this same user.
        /// </summary>
        public async Task<bool> Load(ImportUserData user, bool userToCreate, bool userToUpdate)
        {
            if (user == null)
            {
                _logger.LogError("Entity is null - Tenant : {TenantId} - Organization : {OrganizationId}", tenantId, organizationId);
                Result = "Fail since user passed to Load is null";
                return false;
            }

            try
            {
                // Roles are computed before either command, so create and update carry the same
                // list; a failure in CreateUserRoles lands in the catch below.
                var roles = await CreateUserRoles(user);
                if (userToCreate)
                {
                    // User name is the email, display name is first and last name joined by a
                    // space, and Language is the mapped locale key or null. Each PersonInfo value
                    // is serialized by Newtonsoft and reparsed by System.Text.Json into a
                    // JsonElement, e.g. Anna becomes the JSON string element "Anna".
                    var command = new CreateUserCommand()
                    {
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        DisplayName = user.FirstName + " " + user.LastName,
                        Email = user.Email,
                        Roles = roles.ToArray(),
                        TwoFactorEnabled = false,
                        PhoneNumber = user.PhoneNumber,
                        CountryCode = "BD",                                                  // ISO-2 country code is the standard
                        Language = LanguagesToKeyMap.GetValueOrDefault(user.Language),
                        Salutation = user.Salutation,
                        PersonaEnabled = false,
                        UserName = user.Email,
                        ItemId = System.Guid.NewGuid().ToString(),
                        Password = "",
                        MailPurpose = "",
                        DefaultPassword = "",
                        HostDomain = "",
                        RegisteredBy = RegisteredBy.portal,
                        PersonInfo = new Dictionary<string, object>()
                        {
                            { "FirstName", JsonDocument.Parse(JsonConvert.SerializeObject(user.FirstName)).RootElement },

                            { "LastName", JsonDocument.Parse(JsonConvert.SerializeObject(user.LastName)).RootElement },

                            { "DisplayName", JsonDocument.Parse(JsonConvert.SerializeObject(user.FirstName + " " + user.LastName)).RootElement },

                            { "Email", JsonDocument.Parse(JsonConvert.SerializeObject(user.Email)).RootElement },

                            { "PhoneNumber", JsonDocument.Parse(JsonConvert.SerializeObject(user.PhoneNumber)).RootElement },

                            { "Salutation", JsonDocument.Parse(JsonConvert.SerializeObject(user.Salutation)).RootElement },

                            { "Language", JsonDocument.Parse(JsonConvert.SerializeObject(LanguagesToKeyMap.GetValueOrDefault(user.Language))).RootElement },

                            { "ProfileImageId", JsonDocument.Parse(JsonConvert.SerializeObject("")).RootElement }
                        }
                    };

                    CommandResponse response = await _commandHandler
                        .SubmitAsync<CreateUserCommand, CommandResponse>(command);

                    // Response errors stop this row; the messages are joined with semicolons for
                    // the log.
                    if (!response.Errors.IsValid)
                    {
                        _logger.LogError("Failed to create user - Tenant : {TenantId} - Organization : {OrganizationId} - user Email: {UserEmail} -  Error Message: {ErrorMessage}", tenantId, organizationId, user.Email, string.Join("; ", response.ErrorMessages));
                        Result = "Import Users Failed";
                        return false;
                    }
                }
                else if (userToUpdate)
                {
                    // Only the email, the recomputed roles and the existing user's ID are sent, so
                    // other columns of the row are not applied to an existing user.
                    var command = new UpdateUserCommand()
                    {
                        Email = user.Email,
                        Roles = roles.ToArray(),
                        UserId = UserAvailability.UserId
                    };

                    CommandResponse response = await _commandHandler
                        .SubmitAsync<UpdateUserCommand, CommandResponse>(command);

                    if (!response.Errors.IsValid)
                    {
                        _logger.LogError("Failed to update user - Tenant : {TenantId} - Organization : {OrganizationId} - user Email: {UserEmail} -  Error Message: {ErrorMessage}", tenantId, organizationId, user.Email, string.Join("; ", response.ErrorMessages));
                        Result = "Import Users Failed";
                        return false;
                    }
                }
            }
            catch (System.Exception error)
            {
                // Any exception from role building or submission becomes a failed row rather than
                // stopping the sheet.
                _logger.LogError("Failed to create/update user - Tenant : {TenantId} - Organization : {OrganizationId} - user Email: {UserEmail} -  Error Message: {ErrorMessage}", tenantId, organizationId, user.Email, error.Message);
                Result = "Import Users Failed";
                return false;
            }

            // The success text is the same for created and updated users. When neither flag is
            // set, nothing was submitted and the text reads as failed, while the method returns
            // true. TransformExcel calls Load only with one flag set.
            if (userToCreate || userToUpdate)
            {
                Result = "Successfully Created User";
            }
            else
            {
                Result = "Import Users Failed";
            }

            return true;
        }

        /// <summary>
        /// Builds the imported user's role list from fixed base roles, an admin or user role for
        /// the organization, and feature roles. Features, sub-roles and menus are drawn from the
        /// definitions matching the caller's own organization roles.
        /// </summary>
        public async Task<List<string>> CreateUserRoles(ImportUserData user)
        {
            // Loads every feature, sub-feature and menu definition; the command is submitted with
            // a null payload.
            var arcfeatures = await _commandHandler.SubmitAsync<ArcFeatureCommand, List<ArcFeature>>(null);

            // Keeps the caller's roles that contain the organization ID and cuts each at the first
            // underscore, so esig_org42 becomes esig. The result is matched against RoleName
            // values.
            List<string> userRoles = _securityContextProvider.GetSecurityContext()
            .Roles.Where(userRole => userRole.Contains(organizationId)).Select(role => role.Split("_")[0].Trim()).ToList();

            var rolesToCheck = new List<string>(userRoles);

            // Only definitions whose RoleName is among the caller's cut role names are used below.
            var oderedFetures = arcfeatures.Where(f => rolesToCheck.Contains(f.RoleName)).ToList();

            var menus = oderedFetures.Where(f => f.Type == "menu").ToList();

            // Icons are attached by matching Role to a feature's RoleName; a feature with no match
            // gets a null Icon.
            var Icons = new List<Icon>
            {
                new Icon { Role = "insight", Name = "icon-icn_insights", Type = "Custom" },
                new Icon { Role = "lead", Name = "icon-icn_individuals", Type = "Custom" },
                new Icon { Role = "organ", Name = "icon-icn_organizations", Type = "Custom" },
                new Icon { Role = "buyingcenter", Name = "icon-icn_buying_centers", Type = "Custom" },
                new Icon { Role = "campaign", Name = "icon-icn_campaigns", Type = "Custom" },
                new Icon { Role = "event", Name = "icon-icn_events", Type = "Custom" },
                new Icon { Role = "dms", Name = "icon-icn_file_manager", Type = "Custom" },
                new Icon { Role = "esig", Name = "icon-icn_esignature", Type = "Custom" },
                new Icon { Role = "signage", Name = "icon-icn_digital_signage", Type = "Custom" },
                new Icon { Role = "task", Name = "list_alt", Type = "Mat" },
                new Icon { Role = "uam", Name = "icon-icn_users", Type = "Custom" },
                new Icon { Role = "persona", Name = "icon-icn_personalizations", Type = "Custom" },
                new Icon { Role = "language", Name = "language", Type = "Mat" }
            };

            // Each top-level feature becomes a Feature with empty Menus and SubRoles, which the
            // next two steps fill.
            List<Feature> orderedFeatures = oderedFetures.Where(f => f.Type == "feature")
            .Select(m => new Feature
            {
                FeatureName = m.FeatureName,
                AppName = m.AppName,
                RoleName = m.RoleName,
                ItemId = m.ItemId,
                Menus = new List<string>(),
                SubRoles = new List<SubRole>(),
                Icon = Icons.FirstOrDefault(f => f.Role == m.RoleName),
                Checked = false
            }).ToList();

            // A sub-feature joins the first feature that shares its AppName, with Parent set to
            // that feature's ItemId. A sub-feature with no such feature is dropped.
            foreach (var element in oderedFetures)
            {
                if (element.Type == "subfeature")
                {
                    var index = orderedFeatures.FindIndex(f => f.AppName == element.AppName);
                    if (index > -1)
                    {
                        orderedFeatures[index].SubRoles.Add(new SubRole
                        {
                            Parent = orderedFeatures[index].ItemId,
                            RoleName = element.RoleName,
                            Checked = false
                        });
                    }
                }
            }

            // The Select mutates the same Feature objects that orderedFeatures holds, so the menu
            // added here is visible through both lists. Only the first menu whose DependedFeature
            // contains the feature's ItemId is added.
            List<Feature> AdminFeatures = orderedFeatures.Select(m =>
            {
                var ParentMenu = menus.Find(f => f.DependedFeature.Contains(m.ItemId));
                if (ParentMenu != null)
                {
                    m.Menus.Add(ParentMenu.RoleName);
                }
                return m;
            }).ToList();

            List<string> features = new List<string>();
            // The comparison is case-sensitive: only the exact text Admin receives every permitted
            // feature. Any other role, including admin, goes through the Feature(s) column.
            if (user.Role == "Admin")
            {
                features = GetAdminFeatures(features, AdminFeatures);
            }
            else
            {
                features = GetUserFeatures(features, user.Features, orderedFeatures, menus);
            }

            // Distinct removes repeats, such as a menu shared by several features.
            features = features.Distinct().ToList();

            // The company role embeds the lower-cased Role text, e.g. Admin gives companyadmin and
            // User gives companyuser.
            List<string> roles = new List<string>
            {
                "appuser",
                "anonymous",
                $"company_{organizationId}",
                $"company{user.Role.ToLower()}",
            };

            if (user.Role == "Admin")
            {
                roles.Add($"admin_{organizationId}");
            }
            else
            {
                roles.Add($"user_{organizationId}");
            }
            roles.AddRange(features);

            return roles;
        }

        /// <summary>
        /// Grants an admin every permitted feature role, that feature's menu roles and its
        /// sub-roles, each suffixed with an underscore and the organization ID. The list passed in
        /// is appended to and returned.
        /// </summary>
        private List<string> GetAdminFeatures(List<string> featureRoles, List<Feature> AdminFeatures)
        {
            foreach (var ofeature in AdminFeatures)
            {
                featureRoles.Add(ofeature.RoleName + "_" + organizationId);
                featureRoles.AddRange(ofeature.Menus.Select(m => m + "_" + organizationId).ToList());
                foreach (SubRole sub in ofeature.SubRoles)
                {
                    featureRoles.Add(sub.RoleName + "_" + organizationId);
                }
            }
            return featureRoles;
        }

        /// <summary>
        /// Grants the labels in the Feature(s) cell, which are separated by :::. It also grants the
        /// parent of each sub-feature and the menu of each granted feature found in list. For
        /// example, Campaign - SMS Campaign ::: Task yields campaign_{org}, campaignsms_{org} and
        /// task_{org}, plus menu roles where those features appear in list with a menu.
        /// </summary>
        private List<string> GetUserFeatures(List<string> featureRoles, string userFeatures, List<Feature> list, List<ArcFeature> menus)
        {
            // Splitting an empty cell gives one empty label, which has no mapping, so no feature
            // role is added.
            var features = userFeatures.Trim().Split(":::");
            foreach (var f in features)
            {
                string featureRole = PropertiesToFeatureMap.GetValueOrDefault(f.Trim());
                if (featureRole == null)
                {
                    continue;
                }
                // A parent is added once and only when it differs from the role. So lead is not
                // doubled, while organ adds lead_{org} before organ_{org}.
                string parentFeatureRole = SubFeaturesToFeatureMap.GetValueOrDefault(featureRole);
                if (!string.IsNullOrEmpty(parentFeatureRole) && parentFeatureRole != featureRole && !featureRoles.Contains(parentFeatureRole + "_" + organizationId))
                {
                    featureRoles.Add(parentFeatureRole + "_" + organizationId);
                }
                featureRoles.Add(featureRole + "_" + organizationId);
            }
            // This runs after all labels are processed, so a menu is added for any granted feature
            // in list, whichever label granted it.
            featureRoles.AddRange(list.Select(m =>
            {
                var ParentMenu = menus.Find(f => f.DependedFeature.Contains(m.ItemId));
                if (ParentMenu != null && featureRoles.Contains(m.RoleName + "_" + organizationId))
                {
                    return ParentMenu.RoleName + "_" + organizationId;
                }
                return null;
            }).Where(role => role != null).ToList());

            return featureRoles;
        }

        /// <summary>
        /// Reads every sheet except User Upload Instructions and maps its header row. For each data
        /// row it builds an entity, checks availability, validates it and calls Load, collecting
        /// one result text per row. The workbook gets an Import Result column and is serialized
        /// into the returned stream when at least one sheet had recognised headers.
        /// </summary>
        private async Task<Dictionary<string, object>> TransformExcel(Stream stream)
        {
            // User is reset so that no payload from an earlier call lingers.
            Workbook = WorkbookFactory.Create(stream);
            User = null;

            bool fileImportSuccessful = false;
            // Indexed by sheet position; entries stay false for skipped, invalid or empty sheets,
            // which then get no row results.
            bool[] sheetsImportSuccessful = new bool[Workbook.NumberOfSheets];
            string instructionSheetName = "User Upload Instructions";

            for (int i = 0; i < Workbook.NumberOfSheets; i++)
            {
                var sheet = Workbook.GetSheetAt(i);
                // The instruction sheet name must match exactly, including case.
                if (!sheet.SheetName.Equals(instructionSheetName))
                {
                    IRow headerRow = sheet.GetRow(0);
                    var importResults = new List<string>();

                    var fileColumnMapping = new Dictionary<string, int>();
                    // LastCellNum is one past the last used cell index, so the result column lands
                    // right after the existing ones; headers in columns 0 to 7 give column 8.
                    int resultColumnIndex = headerRow.LastCellNum;
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        if (headerRow.GetCell(j) != null && ColumnNames.Contains(headerRow.GetCell(j).ToString().Trim()))
                        {
                            // A header repeated in row 0 makes Add throw, which ends the whole
                            // import with an exception.
                            fileColumnMapping.Add(headerRow.GetCell(j).ToString().Trim(), j);
                        }
                    }

                    // One sheet with recognised headers is enough for the whole file to count as
                    // successful.
                    if (ValidateFile(fileColumnMapping))
                    {
                        fileImportSuccessful = true;
                        sheet = Workbook.GetSheetAt(i);
                        // LastRowNum is the zero-based index of the last row, so a value below 1
                        // means there is no data row.
                        if (sheet.LastRowNum < 1)
                        {
                            _logger.LogError("Failed Users Import for sheet at index {I} - Sheet is empty! - Tenant : {TenantId} - Organization : {OrganizationId} - ", i, tenantId, organizationId);
                            sheetsImportSuccessful[i] = false;
                        }
                        else
                        {
                            // Rows 1 through LastRowNum inclusive are read. The branches below add
                            // one entry per row, so importResults lines up with the rows for
                            // AddImportResultsToSheet.
                            for (int j = 1; j < sheet.LastRowNum + 1; j++)
                            {
                                // A missing row still yields an entity: mapped cell reads fail
                                // inside CreateImportedEntity and fall back to empty strings.
                                var importedEntity = CreateImportedEntity(fileColumnMapping, sheet.GetRow(j));
                                if (importedEntity != null)
                                {
                                    // An empty email skips the availability command and clears
                                    // both flags, so the row is not submitted.
                                    if (!string.IsNullOrEmpty(importedEntity.Email))
                                    {
                                        var UserAvailabiltyCommand = new Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays.UserOrgAvailablityCommand()
                                        {
                                            UserName = importedEntity.Email.Trim(),
                                            OrganizationId = organizationId
                                        };
                                        UserAvailability = await _commandHandler.SubmitAsync<Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays.UserOrgAvailablityCommand, Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays.UserOrgAvailablityResponse>(UserAvailabiltyCommand);
                                        // The same response feeds both flags and stays in
                                        // UserAvailability for the update path in Load.
                                        createUser = UserAvailability.IsAvailable && UserAvailability.IsUserAvailable;
                                        updateUser = UserAvailability.IsAvailable && !UserAvailability.IsUserAvailable;
                                    }
                                    else
                                    {
                                        createUser = false;
                                        updateUser = false;
                                    }

                                    // Validation runs on the raw entity, before CreateUserPayload
                                    // trims fields and resolves the salutation.
                                    var validationResult = _importUserDataValidator.Validate(importedEntity);
                                    if (validationResult.IsValid)
                                    {
                                        try
                                        {
                                            bool loadSuccessful = false;
                                            // A row reaches Load only when one flag is set;
                                            // otherwise it is recorded as User Already Exists
                                            // without any command.
                                            if (createUser || updateUser)
                                            {
                                                User = await CreateUserPayload(importedEntity);
                                                _logger.LogInformation("Import Users - Tenant : {TenantId} - Organization : {OrganizationId} - User Payload Creation Successful for : {UserEmail} - Load Starting now... ", tenantId, organizationId, User.Email);

                                                // Load leaves its outcome text in Result, which is
                                                // recorded next; its return value is only logged.
                                                loadSuccessful = await Load(User, createUser, updateUser);
                                            }
                                            else
                                            {
                                                Result = "User Already Exists";
                                            }

                                            importResults.Add(Result);
                                            _logger.LogInformation("Import Users - Tenant : {TenantId} - Organization : {OrganizationId} - User ID: {UserEmail} - Load Result: {LoadResult}", tenantId, organizationId, importedEntity.Email, loadSuccessful);
                                        }
                                        catch (System.Exception error)
                                        {
                                            // Failures escaping CreateUserPayload or Load are
                                            // recorded for this row, and processing moves on.
                                            importResults.Add("Import Failed");
                                            _logger.LogError("Import User Failed - Tenant : {TenantId} - Organization : {OrganizationId} - Error: {ErrorMessage} - User Payload Creation - Entity: {ImportedEntity}", tenantId, organizationId, error.Message, JsonConvert.SerializeObject(importedEntity).ToString());
                                        }
                                    }
                                    else
                                    {
                                        // Invalid rows get an empty entry when CheckEmptyRow
                                        // returns true, and a failure message otherwise; validator
                                        // errors go only to the log.
                                        if (CheckEmptyRow(importedEntity))
                                        {
                                            importResults.Add("");
                                        }
                                        else
                                        {
                                            _logger.LogInformation("Failed User Import - Tenant : {TenantId} - Organization : {OrganizationId} - Sheet {I}, Row {J} - Imported Entity failed Validation. Errors - {validationSuccessErrors}", tenantId, organizationId, i, j, JsonConvert.SerializeObject(validationResult.Errors).ToString());
                                            importResults.Add("Failed to Create User. Data provided not valid. - Tenant : " + tenantId + " - Organization : " + organizationId);
                                        }
                                    }
                                }
                                else
                                {
                                    _logger.LogInformation("Failed User Import - Tenant : {TenantId} - Organization : {OrganizationId} - Sheet {I}, Row {J} - Imported Entity is null", tenantId, organizationId, i, j);
                                    importResults.Add("Failed to import user");
                                }
                            }
                            // Marked processed once every row was visited, however many rows
                            // failed.
                            sheetsImportSuccessful[i] = true;
                        }
                    }
                    else
                    {
                        _logger.LogError("Failed Users Import for sheet at index {I} - Sheet does not meet sheet validation! - Tenant : {TenantId} - Organization : {OrganizationId}", i, tenantId, organizationId);
                    }

                    // add header
                    sheet.GetRow(0).CreateCell(resultColumnIndex).SetCellValue("Import Result");
                    // The Import Result header is written for every non-instruction sheet, but row
                    // results only for sheets whose rows were processed.
                    if (sheetsImportSuccessful[i])
                    {
                        AddImportResultsToSheet(sheet, importResults, resultColumnIndex);
                    }
                }
            }

            // The stream stays empty when no sheet had recognised headers; Transform then stops
            // before using it.
            MemoryStream resultStream = new MemoryStream();
            if (!fileImportSuccessful)
            {
                _logger.LogError("Failed Users Import - File does not meet file validation! - Tenant : {TenantId} - Organization : {OrganizationId} - ", tenantId, organizationId);
            }
            else
            {
                //save the result loaded in an excel sheet
                Workbook.Write(resultStream);
            }

            // These two entries are exactly what Transform checks for.
            return new Dictionary<string, object>
            {
                ["success"] = fileImportSuccessful,
                ["resultStream"] = resultStream
            };
        }

        /// <summary>
        /// Writes each result into the result column of rows 1 onward. Nothing is written when the
        /// sheet is null, the results are empty or the counts differ, because a mismatch would
        /// place results beside the wrong rows.
        /// </summary>
        private void AddImportResultsToSheet(ISheet sheet, List<string> importResults, int resultColumnIndex)
        {
            if (sheet == null)
            {
                _logger.LogError("Users Bulk Import - Sheet is empty! - Tenant : {TenantId} - Organization : {OrganizationId} - ", tenantId, organizationId);
                return;
            }

            if (importResults == null || importResults.Count <= 0)
            {
                _logger.LogError("Users Bulk Import - Tenant : {TenantId} - Organization : {OrganizationId} - For Sheet {SheetName} - Import Results list is empty!", tenantId, organizationId, sheet.SheetName);
                return;
            }

            // Row 0 is the header, so LastRowNum equals the number of data rows; LastRowNum 5
            // expects five results.
            if (sheet.LastRowNum != importResults.Count)
            {
                _logger.LogError("Users Bulk Import - Tenant : {TenantId} - Organization : {OrganizationId} - For Sheet {SheetName} - Sheet row count and import results count are not equal!", tenantId, organizationId, sheet.SheetName);
                return;
            }

            for (int i = 0; i < importResults.Count; i++)
            {
                sheet.GetRow(i + 1).CreateCell(resultColumnIndex).SetCellValue(importResults[i]);
            }
        }

        /// <summary>
        /// Builds an ImportUserData from one row by reading each recognised column as trimmed text
        /// and setting the matching property by reflection. Missing columns, null cells and read
        /// failures all become empty strings, so later Trim and ToLower calls meet no null from
        /// these columns.
        /// </summary>
        private ImportUserData CreateImportedEntity(Dictionary<string, int> fileColumnMapping, IRow row)
        {
            ImportUserData Entity = new ImportUserData();
            foreach (var columnName in ColumnNames)
            {
                var propertyName = PropertiesToColumnMap.GetValueOrDefault(columnName);
                try
                {
#pragma warning disable CA1854 // Prefer the 'IDictionary.TryGetValue(TKey, out TValue)' method
                    // When the header is absent, the row is not touched. Otherwise the cell's
                    // ToString text is trimmed, so numeric cells arrive in NPOI's text form.
                    string value = (fileColumnMapping.ContainsKey(columnName) && row.GetCell(fileColumnMapping[columnName]) != null) ? row.GetCell(fileColumnMapping[columnName]).ToString().Trim() : string.Empty;
#pragma warning restore CA1854 // Prefer the 'IDictionary.TryGetValue(TKey, out TValue)' method
                    // The value is always a string, so each mapped property has to accept one.
                    Entity.GetType().GetProperty(propertyName).SetValue(Entity, value);
                }
                catch (System.Exception ception)
                {
                    _logger.LogError("User Import - Failed to extract {Column} - Exception: {StackTrace}", columnName, ception.StackTrace);
                    Entity.GetType().GetProperty(propertyName).SetValue(Entity, string.Empty);
                }
            }
            // Any property still null afterwards, including ones fed by no column, is set to an
            // empty string.
            var properties = Entity.GetType().GetProperties().Select(property => property.Name).ToList();
            foreach (var propertyName in properties)
            {
                if (Entity.GetType().GetProperty(propertyName).GetValue(Entity) == null)
                {
                    Entity.GetType().GetProperty(propertyName).SetValue(Entity, string.Empty);
                }
            }

            return Entity;
        }

        /// <summary>
        /// Rejects a sheet only when no checked header was found; one recognised column is enough.
        /// The last key checked is Features, while the recognised header is Feature(s), so a sheet
        /// whose only known header is Feature(s) is rejected.
        /// </summary>
        private static bool ValidateFile(Dictionary<string, int> columnNames)
        {
            if (columnNames == null || columnNames.Count == 0 ||
                (
                 !columnNames.ContainsKey("Salutation") &&
                 !columnNames.ContainsKey("First Name") &&
                 !columnNames.ContainsKey("Last Name") &&
                 !columnNames.ContainsKey("Email") &&
                 !columnNames.ContainsKey("Phone Number") &&
                 !columnNames.ContainsKey("Language") &&
                 !columnNames.ContainsKey("Role") &&
                 !columnNames.ContainsKey("Features")
                ))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a cleaned copy of a validated row. Text fields are trimmed, and the salutation
        /// becomes the stored value that matches case-insensitively, or empty when none matches.
        /// Features is copied untrimmed and trimmed later in GetUserFeatures.
        /// </summary>
        private async Task<ImportUserData> CreateUserPayload(ImportUserData importedEntity)
        {
            _logger.LogInformation("****************User creation start********************");
            // The salutation list is fetched from the repository again for every row.
            var foundSalutation = (await _repo.GetSalutations()).Find(x => x.Value.ToLower() == importedEntity.Salutation.ToLower().Trim());
            return new ImportUserData
            {
                Salutation = foundSalutation == null ? string.Empty : foundSalutation.Value,
                FirstName = importedEntity.FirstName.Trim(),
                LastName = importedEntity.LastName.Trim(),
                Email = importedEntity.Email.Trim(),
                PhoneNumber = importedEntity.PhoneNumber.Trim(),
                Language = importedEntity.Language.Trim(),
                Role = importedEntity.Role.Trim(),
                Features = importedEntity.Features
            };
        }

        /// <summary>
        /// Publishes the outcome as a user-specific event with action type IMPORT, correlated by
        /// the source file ID.
        /// </summary>
        private async Task Notify(bool importSuccessful, string fileId)
        {
            var importNotification = new Events.UsersImportEvent
            {
                Success = importSuccessful,
                MessageCoRelationId = fileId,
                ActionType = "IMPORT"
            };

            await _eventPublisher.PublishUserSpecificEventAsync(importNotification);
        }

        /// <summary>
        /// Returns true only when salutation, first and last name, email, language and role are all
        /// blank and the role also equals Admin, or equals User with blank Features. The phone
        /// number is not checked.
        /// </summary>
        private static bool CheckEmptyRow(ImportUserData importedEntity)
        {
            if (string.IsNullOrWhiteSpace(importedEntity.Salutation) && string.IsNullOrWhiteSpace(importedEntity.FirstName) && string.IsNullOrWhiteSpace(importedEntity.LastName) && string.IsNullOrWhiteSpace(importedEntity.Email) && string.IsNullOrWhiteSpace(importedEntity.Language) && string.IsNullOrWhiteSpace(importedEntity.Role))
            {
                if ((importedEntity.Role == "Admin") || (importedEntity.Role == "User" && string.IsNullOrWhiteSpace(importedEntity.Features)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
