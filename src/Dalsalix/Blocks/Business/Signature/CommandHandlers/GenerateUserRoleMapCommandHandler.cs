/*
 * Repairs the user, person, connection and user-role-map records tied to one email address, and
 * records each step as a timestamped line in a trace list on the command. HandleAsync loads the
 * persons for the email, picks the oldest person's id and a creator id that resolves to an
 * existing user, then merges and deletes duplicate persons. It then pushes base and organization
 * roles from person to user and rebuilds the person's organizations from the user's roles. Person,
 * connection and user are written back, and the user's role maps are pruned, deduplicated and
 * re-tagged per organization. The current command and both role-map queues live in fields, so each
 * run replaces the state left by the previous one.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using System.Text.RegularExpressions;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    /// <summary>
    /// Runs the repair for one command and reports through its bool result whether the repair path
    /// was entered.
    /// </summary>
    public class GenerateUserRoleMapCommandHandler : ICommandHandler<GenerateUserRoleMapCommand, bool>
    {
        private readonly IRequestRepository _requestRepository;
        /// <summary>
        /// Command of the current run; HandleAsync replaces it on entry, and every helper appends
        /// its trace lines to its ProcessTrackingInHandler list.
        /// </summary>
        private GenerateUserRoleMapCommand _command;
        private readonly ILogger<GenerateUserRoleMapCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        /// <summary>
        /// Role maps built by PrepareToInsertUserRoleMap; AssureOrganizationPlacementInUserRoleMap
        /// resets this list at its start and writes it in one batch at its end.
        /// </summary>
        private List<UserRoleMap> userRoleMapsToInsert = new();
        /// <summary>
        /// Existing role maps whose tags were changed in memory; they are reset and flushed
        /// together with the insert queue.
        /// </summary>
        private List<UserRoleMap> userRoleMapsToUpdate = new();
        public GenerateUserRoleMapCommandHandler(ISecurityContextProvider securityContextProvider,
            IRequestRepository requestRepository,
            ILogger<GenerateUserRoleMapCommandHandler> logger)

        {
            _securityContextProvider = securityContextProvider;
            _requestRepository = requestRepository;
            _logger = logger;
        }

        /// <summary>
        /// Synchronous entry point that blocks the calling thread until HandleAsync finishes and
        /// returns its result.
        /// </summary>
        public bool Handle(GenerateUserRoleMapCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Repairs the account for command.Email. It returns false when no person exists or the
        /// account already looks like a bare prospective user. It returns true otherwise, even when
        /// no user is found and nothing is repaired. Every exit path stores the trace through
        /// InserDrataTiaInsurenceTracker.
        /// </summary>
        public async Task<bool> HandleAsync(GenerateUserRoleMapCommand command)
        {
            // Stored first because every helper and the tracker write go through _command rather
            // than through a parameter.
            _command = command;
            // A fresh list per run, so lines from an earlier run on the same command object are
            // discarded.
            _command.ProcessTrackingInHandler = new List<string>();
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 1 --Process Start -- Dratatia start it's work");
            _logger.LogInformation("***** Start the process of DrataTia **********");
            // Pauses one second before the first read of persons.
            await Task.Delay(1000);
            var persons = await _requestRepository.GetPersonsByEmail(command.Email);
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 2 -- Check Persons -- Person count -- {persons?.Count ?? 0}");
            _logger.LogInformation($"DrataTia: Person count -- {persons?.Count ?? 0}");
            // A null result and an empty list are treated alike: the trace is saved and the run
            // ends with false.
            if (persons == null || persons.Count == 0)
            {
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 3 -- Person -- Person not found");
                _logger.LogInformation($"DrataTia: Person not found");
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 4 -- Process End -- Can not processed. user not found.");
                await InserDrataTiaInsurenceTracker();
                return false;
            }
            // Only the first person in repository order feeds the check below and
            // GetGenuinePerson; the other matches are handled later as duplicates.
            var person = persons.FirstOrDefault();

            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 3 -- First Person -- Take First Person -- Id -- {person.ItemId}");
            _logger.LogInformation($"DrataTia: Get first person which id -- {person.ItemId}");
            // Exits with false only when exactly one person exists and its roles are exactly
            // appuser and prospectiveuser. For example, roles ["appuser","prospectiveuser"] stop
            // here, but ["appuser","prospectiveuser","companyuser"] or two persons with the same
            // email go on to the repair.
            if (persons.Count() == 1 && person.Roles.Count() == 2 && person.Roles.Contains("appuser") && person.Roles.Contains("prospectiveuser"))
            {
                 _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 4 -- Process End -- Person count 1, person roles count 2, has appuser/prospectiveuser user");
                _logger.LogInformation($"DrataTia: Person count 1, person roles count 2, has appuser/prospectiveuser user");
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 5 -- Process End --Process End --");
                await InserDrataTiaInsurenceTracker();
                return false;
            }
            // Item1 is the oldest person's id, Item2 a creator id that resolves to a user, and
            // Item3 the proposed user id.
            var creatUsers = await GetGenuinePerson(person);
            // The person is reloaded by the chosen user id, so from here on it can be a different
            // record from the first match above.
            person = await _requestRepository.GetPersonByUserId(creatUsers.Item2);
            var user = await _requestRepository.GetUser(creatUsers.Item2);
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 4 -- Get Person -- Person -- Id -- {person?.ItemId}");
            _logger.LogInformation($"DrataTia: User -- {user?.ItemId ?? "user is null"}");
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 5 -- Get User -- User -- {user?.ItemId}");

            // With no user for the chosen id nothing is changed, yet the run still ends with true.
            if (user != null)
            {
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 6 -- User -- User -- Id -- {user.ItemId}");
                // The order matters. Duplicates are merged first so their organizations reach the
                // role sync. CheckPersonToUserSync adds user_ roles for those organizations,
                // CheckUserToPersonSync rebuilds the organization list from the roles, and
                // CheckRolesAllowed then derives the allowed-role lists from that final
                // organization list.
                await HandlePersonDuplication(person);
                CheckPersonToUserSync(user, person);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 7 -- Check Person Roles -- Roles -- {JsonConvert.SerializeObject(person.Roles)}");
                await CheckUserToPersonSync(user, person);
                CheckRolesAllowed(user, person);
                // When the reloaded person does not carry the oldest person's id, the record is
                // re-keyed. HandlePersonDuplication has already deleted the other persons with
                // this email, which frees that id for reuse.
                if (!person.ItemId.Equals(creatUsers.Item1))
                {
                    _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 8 -- Check Person Id -- person.ItemId is not equal with itemIdandCreatedBy.itemId");
                    // The old record is deleted before the insert so that only the re-keyed copy
                    // remains.
                    await _requestRepository.DeletePersons(new List<string>() { person.ItemId });
                    _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 9 -- Delete Person -- person.ItemId -- {person.ItemId}");
                    // Keeps the previous id, creator and proposed user id as text on the record; a
                    // null ProposedUserId is first set to an empty string.
                    person.EmergencyContactRelation = $"ItemId:{person.ItemId} CreatedBy:{person.CreatedBy} ProposedUserId:{person.ProposedUserId ?? (person.ProposedUserId = string.Empty)}";
                    // The old creator loses read access and the chosen user gains it. Distinct
                    // collapses the entry if the two ids are the same, and the same array is then
                    // shared by the read, write and update lists.
                    var idToRead = person.IdsAllowedToRead.ToList();
                    idToRead.Remove(person.CreatedBy);
                    idToRead.Add(creatUsers.Item2);
                    person.IdsAllowedToWrite = person.IdsAllowedToUpdate = person.IdsAllowedToRead = idToRead.Distinct().ToArray();
                    person.ItemId = creatUsers.Item1;
                    person.CreatedBy = creatUsers.Item2;
                    person.ProposedUserId = creatUsers.Item2;
                    await _requestRepository.InsertPerson(new List<Person>() { person });
                    _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 10 -- Insert Person -- person.ItemId -- {person.ItemId}");
                }
                var connection = await _requestRepository.GetConnectionByUserId(user.ItemId);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 11 -- Get Connection -- person.ItemId -- {person.ItemId}");
                // Points the user's connection at the person's current id, which may have changed
                // in the re-key step above.
                if (!connection.ChildEntityID.Equals(person.ItemId))
                {
                    connection.ChildEntityID = person.ItemId;
                    await _requestRepository.UpdatePersonConnection(user.ItemId, connection);
                    _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 12 -- Update Connection -- {JsonConvert.SerializeObject(connection)}");
                }
                // The user and the person are persisted only here, after all the in-memory role
                // and organization changes.
                await _requestRepository.UpdateUser(user);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 13 -- Update User -- {JsonConvert.SerializeObject(new { user.ItemId, user.Roles })}");
                await _requestRepository.UpdatePerson(person);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 14 -- Update Person -- {JsonConvert.SerializeObject(new { person.ItemId, person.Roles, person.OrganizationList })}");
                // Runs last because it reads the final user roles and the person's rebuilt
                // organization list.
                await AssureOrganizationPlacementInUserRoleMap(user, person);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 15 -- Update UserRoleMap --Finsihed update user role maps");
            }
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - 16 -- Process End --  Process End --");
            await InserDrataTiaInsurenceTracker();
            return true;
        }
        /// <summary>
        /// Saves the whole command, trace included, under a new GUID each time, so every exit path
        /// stores a separate record.
        /// </summary>
        private async Task InserDrataTiaInsurenceTracker()
        {
            _command.ItemId = Guid.NewGuid().ToString();
            await _requestRepository.InserDratatia(_command);
        }
        /// <summary>
        /// Reads the persons for the email again and takes the oldest by CreateDate. It then scans
        /// the persons in repository order and copies onto that oldest object the first CreatedBy
        /// that resolves to an existing user. For example, if A is older with a creator that has no
        /// user and B's creator u2 has one, the result is (A.ItemId, u2, A.ProposedUserId or "").
        /// If no creator resolves, the oldest person's own CreatedBy is returned.
        /// </summary>
        private async Task<(string, string, string)> GetGenuinePerson(Person person)
        {
            var personsWithThisEmail = await _requestRepository.GetPersonsByEmail(person.Email);
            person = personsWithThisEmail.OrderBy(p => p.CreateDate).ToList().FirstOrDefault();
            foreach (var p in personsWithThisEmail)
            {
                var user = await _requestRepository.GetUser(p.CreatedBy);
                if (user != null)
                {
                    person.CreatedBy = p.CreatedBy;
                    break;
                }
            }
            // Also sets a null ProposedUserId to an empty string on the in-memory object.
            return (person.ItemId, person.CreatedBy, person.ProposedUserId ?? (person.ProposedUserId = string.Empty));
        }

        /// <summary>
        /// Merges every other person with the same email into the given person and removes them.
        /// Organizations whose id was not on the given person at the start are appended to its
        /// list. The other persons are copied to the backup store first and then deleted. Returns
        /// the deleted ids, and an empty list when there are no duplicates.
        /// </summary>
        private async Task<List<string>> HandlePersonDuplication(Person person)
        {
            var duplicatePersons = await _requestRepository.GetPersonsByEmail(person.Email);
            // Snapshot of the organization ids the person already had; organizations appended
            // during the loop are not added to it.
            var orgList = person.OrganizationList.Select(x => x.OrganizationId).ToList();
            var deleteableIds = new List<string>();
            var backupAblePerson = new List<Person>();
            duplicatePersons.ForEach(per =>
            {
                if (!per.ItemId.Equals(person.ItemId))
                {
                    per.OrganizationList.ForEach(org =>
                    {
                        if (!orgList.Contains(org.OrganizationId))
                        {

                            person.OrganizationList.Add(org);
                        }
                    });
                    deleteableIds.Add(per.ItemId);
                    backupAblePerson.Add(per);
                }
            });
            // Backups are written before the delete so the removed records are kept somewhere.
            if (backupAblePerson.Count > 0)
            {
                await _requestRepository.InsertInPersonBackup(backupAblePerson);
            }
            if (deleteableIds.Count > 0)
            {

                await _requestRepository.DeletePersons(deleteableIds);
            }
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - HandlePersonDuplication -- Duplicate Person Delete -- User -- Id -- {(JsonConvert.SerializeObject(deleteableIds))}");
            return deleteableIds;
        }

        /// <summary>
        /// Sets the person's read, write and update role lists to one shared array: admin,
        /// globaladmin and admin_ for each organization. For example, organizations X and Y give
        /// ["admin","globaladmin","admin_X","admin_Y"]. This replaces what CheckPersonToUserSync
        /// put into RolesAllowedToRead.
        /// </summary>
        private void CheckRolesAllowed(User user, Person person)
        {
            var rolesAllowed = new List<string>() { "admin", "globaladmin" };
            person.OrganizationList.ForEach(org =>
            {
                rolesAllowed.Add($"admin_{org.OrganizationId}");
            });
            person.RolesAllowedToRead = person.RolesAllowedToWrite = person.RolesAllowedToUpdate = rolesAllowed.Distinct().ToArray();
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - CheckRolesAllowed -- Check Person RolesAllowedToRead -- {JsonConvert.SerializeObject(person.RolesAllowedToRead)}");
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - CheckRolesAllowed -- Check Person RolesAllowedToUpdate -- {JsonConvert.SerializeObject(person.RolesAllowedToUpdate)}");
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - CheckRolesAllowed -- Check Person IdsAllowedToRead -- {JsonConvert.SerializeObject(person.IdsAllowedToRead)}");
        }

        /// <summary>
        /// Ensures the user holds the five base roles and drops prospectiveuser. For each person
        /// organization without an admin_ or user_ role it adds user_{org} and allows admin_{org}
        /// to read the person. The resulting array is assigned to both user and person.
        /// </summary>
        private void CheckPersonToUserSync(User user, Person person)
        {
            var userRoles = user.Roles.ToList();
            userRoles ??= new List<string>();
            if (!user.Roles.Contains("companyadmin"))
            {
                userRoles.Add("companyadmin");
            }
            if (!user.Roles.Contains("companyuser"))
            {
                userRoles.Add("companyuser");
            }
            if (!user.Roles.Contains("appuser"))
            {
                userRoles.Add("appuser");
            }
            if (!user.Roles.Contains("anonymous"))
            {
                userRoles.Add("anonymous");
            }
            if (!user.Roles.Contains("esigexternal"))
            {
                userRoles.Add("esigexternal");
            }
            // List.Remove drops only the first prospectiveuser entry.
            userRoles.Remove("prospectiveuser");
            foreach (var org in person.OrganizationList)
            {
                // An organization where the user is already admin keeps that role and gets no
                // extra user_ role.
                if (!userRoles.Contains($"admin_{org.OrganizationId}") && !userRoles.Contains($"user_{org.OrganizationId}"))
                {
                    userRoles.Add($"user_{org.OrganizationId}");
                    var rolesAllowedToRead = person.RolesAllowedToRead?.ToList();
                    rolesAllowedToRead ??= new List<string>();
                    rolesAllowedToRead.Add($"admin_{org.OrganizationId}");
                    person.RolesAllowedToRead = rolesAllowedToRead.Distinct().ToArray();
                }
            }
            person.Roles = user.Roles = userRoles.ToArray();
        }

        /// <summary>
        /// Builds the person's organization list from the user's roles. Any role whose text after
        /// its last underscore matches a GUID form, with optional braces, names an organization.
        /// Existing entries are reused, and missing ones are fetched and created with Role
        /// companyadmin when admin_{org} is held, otherwise companyuser. Organizations not named by
        /// a role are dropped. For example, roles ["appuser","user_G1","admin_G2"] yield entries
        /// for G1 and G2, with G2 as companyadmin.
        /// </summary>
        private async Task<bool> CheckUserToPersonSync(User user, Person person)
        {

            var userRoles = user.Roles.ToList();
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - CheckUserToPersonSync -- Sync User Person Roles -- User Roles -- {JsonConvert.SerializeObject(userRoles)}");
            var usersOrganization = new List<string>();
            foreach (var role in userRoles)
            {
                // Splitting on underscores and taking the last piece handles role names of any
                // length, such as feature_x_G1; a role with no underscore is tested as a whole.
                var roles = role.Split("_");
                var orgId = roles[roles.Length - 1];
                if (Regex.Match(orgId, @"^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$").Success)
                {
                    usersOrganization.Add(orgId);
                }
            }
            // Duplicates are removed because a user can hold both admin_ and user_ for the same
            // organization.
            usersOrganization = usersOrganization.Distinct().ToList();
            List<OrganizationList> refinedOrgList = new List<OrganizationList>();
            foreach (var org in usersOrganization)
            {
                if (person.OrganizationList.Select(x => x.OrganizationId).Contains(org))
                {
                    // The reused entry is the same object as in the person's list, so the
                    // default-flag reset below changes that object too.
                    refinedOrgList.Add(person.OrganizationList.Where(x => x.OrganizationId.Equals(org)).FirstOrDefault());
                }
                else
                {
                    var organization = await _requestRepository.GetOrganization(org);
                    refinedOrgList.Add(new OrganizationList()
                    {
                        CreatedDate = DateTime.UtcNow,
                        IsDefaultOrganization = false,
                        OrganizationId = organization.ItemId,
                        OrganizationName = organization.Name,
                        Role = userRoles.Contains($"admin_{org}") ? "companyadmin"
                        : "companyuser"
                    });
                }
            }
            if (refinedOrgList.Count > 0)
            {
                // Enforces exactly one default. If none or several are marked, all flags are
                // cleared and the first entry becomes the default. An empty list skips this and
                // leaves the person with no organizations.
                if (refinedOrgList.Where(x => x.IsDefaultOrganization).Count() != 1)
                {
                    refinedOrgList.ForEach(org => org.IsDefaultOrganization = false);
                    refinedOrgList[0].IsDefaultOrganization = true;
                }
            }
            person.OrganizationList = refinedOrgList;
            // Role contents are not changed here; both sides only receive new arrays with the same
            // roles.
            user.Roles = userRoles.ToArray();
            person.Roles = userRoles.ToArray();
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - CheckUserToPersonSync -- User Roles After Sync -- User Roles -- {JsonConvert.SerializeObject(userRoles)}");
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - CheckUserToPersonSync -- Person Roles After Sync -- Person Roles -- {JsonConvert.SerializeObject(userRoles)}");
            return true;
        }

        /// <summary>
        /// Makes the stored role maps match the user's roles and the person's organizations. It
        /// builds the allowed names, deletes maps with any other name and later duplicates of a
        /// name, then inserts or re-tags maps for every allowed name. Always returns true.
        /// </summary>
        private async Task<bool> AssureOrganizationPlacementInUserRoleMap(User user, Person person)
        {
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - AssureOrganizationPlacementInUserRoleMap -- Update UserRoleMaps Start -- Last Stage");
            userRoleMapsToInsert = new List<UserRoleMap>();
            userRoleMapsToUpdate = new List<UserRoleMap>();
            // The feature role names are combined with each organization id to form allowed names
            // such as {feature}_{org}.
            List<ArcFeature> features = await _requestRepository.GetArcFeatures();
            var dynamicFeatures = features.Select(x => x.RoleName).ToList();
            var possibleUserRoleMapRoleName = new List<string>();
            // Maps organization id to the person's Role for it. Dictionary.Add relies on the ids
            // being distinct, which CheckUserToPersonSync provides.
            var companyAdminOrUser = new Dictionary<string, string>();
            var userRoleMaps = await _requestRepository.GetUserRoleMapDetails(user.ItemId);
            foreach (var org in person.OrganizationList)
            {
                possibleUserRoleMapRoleName.Add($"admin_{org.OrganizationId}");
                possibleUserRoleMapRoleName.Add($"user_{org.OrganizationId}");
                possibleUserRoleMapRoleName.Add($"company_{org.OrganizationId}");
                dynamicFeatures.ForEach(str =>
                {
                    str = $"{str}_{org.OrganizationId}";
                    possibleUserRoleMapRoleName.Add(str);
                });
                companyAdminOrUser.Add(org.OrganizationId, org.Role);
            }
            possibleUserRoleMapRoleName.Add("companyadmin");
            possibleUserRoleMapRoleName.Add("companyuser");
            possibleUserRoleMapRoleName.Add("appuser");
            possibleUserRoleMapRoleName.Add("anonymous");
            possibleUserRoleMapRoleName.Add("esigexternal");
            // Maps whose name is not in the allowed set are queued for deletion.
            var toDeleteUserRoleMap = userRoleMaps.Where(x => !possibleUserRoleMapRoleName.Contains(x.RoleName)).ToList();
            userRoleMaps = userRoleMaps.Where(x => !toDeleteUserRoleMap.Select(f => f.ItemId).Contains(x.ItemId)).ToList();
            List<string> shouldUserRoleMapName = new List<string>();
            // Of several remaining maps with the same name only the first is kept; the rest join
            // the delete list.
            userRoleMaps.ForEach(urm =>
            {
                if (shouldUserRoleMapName.Contains(urm.RoleName))
                {
                    toDeleteUserRoleMap.Add(urm);
                    return;
                }
                shouldUserRoleMapName.Add(urm.RoleName);
            });
            // Called even when the delete list is empty.
            await _requestRepository.DeleteRoleMapDetails(toDeleteUserRoleMap);
            _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - AssureOrganizationPlacementInUserRoleMap -- Delete RoleMaps to update -- {JsonConvert.SerializeObject(toDeleteUserRoleMap)}");
            foreach (var possible in possibleUserRoleMapRoleName)
            {
                if (!possible.Equals("companyadmin") &&
                    !possible.Equals("companyuser") &&
                    !possible.Equals("appuser") &&
                    !possible.Equals("anonymous") &&
                    !possible.Equals("esigexternal")
                )
                {
                    // An organization-scoped name the user holds needs a map tagged with exactly
                    // its organization id. One the user lacks needs a map with no tags. For
                    // example, with organization G and role user_G held, user_G ends with tags [G]
                    // and admin_G with [].
                    if (user.Roles.Contains(possible))
                    {
                        var roles = possible.Split("_");
                        var orgId = roles[roles.Length - 1];
                        // Matches only a map whose tags are exactly [orgId]; if it exists nothing
                        // is queued.
                        var exisitingRoleMapWithItsTags = userRoleMaps.FirstOrDefault(x => x.RoleName == possible && x.Tags.Contains(orgId) && x.Tags.Count() == 1);
                        if (exisitingRoleMapWithItsTags == null)
                        {
                            // A map with the right name but other tags is re-tagged and queued for
                            // update instead of inserting a second one.
                            var itExist = userRoleMaps.FirstOrDefault(x => x.RoleName == possible);
                            if (itExist == null)
                            {
                                PrepareToInsertUserRoleMap(user, possible, new List<string>() { orgId }, true);
                            }
                            else
                            {
                                itExist.Tags = new string[] { orgId };
                                PrepareToUpdateUserRoleMapWithTags(itExist);
                            }
                        }
                    }
                    else
                    {
                        // Any map of this name with an empty tag array already satisfies the rule,
                        // so nothing is queued.
                        var exisitingRoleMapWithoutTags = userRoleMaps.FirstOrDefault(x => x.RoleName == possible && x.Tags.Count() == 0);
                        if (exisitingRoleMapWithoutTags == null)
                        {
                            var itExist = userRoleMaps.FirstOrDefault(x => x.RoleName == possible);
                            if (itExist == null)
                            {
                                // tagRequired false makes the new map's tags empty regardless of
                                // the list passed.
                                PrepareToInsertUserRoleMap(user, possible, new List<string>(), false);
                            }
                            else
                            {
                                itExist.Tags = new string[0];
                                PrepareToUpdateUserRoleMapWithTags(itExist);
                            }
                        }
                    }
                }
                else if (possible.Equals("appuser") || possible.Equals("anonymous") || possible.Equals("esigexternal"))
                {
                    // These three global roles are tagged with every organization id of the
                    // person. An existing map is re-tagged and queued for update on each run, even
                    // if its tags already match.
                    var exisitingRoleMapWithoutTags = userRoleMaps.FirstOrDefault(x => x.RoleName == possible);
                    if (exisitingRoleMapWithoutTags == null)
                    {
                        PrepareToInsertUserRoleMap(user, possible, companyAdminOrUser.Keys.ToList(), true);
                    }
                    else
                    {
                        exisitingRoleMapWithoutTags.Tags = companyAdminOrUser.Keys.ToArray();
                        PrepareToUpdateUserRoleMapWithTags(exisitingRoleMapWithoutTags);
                    }

                }
                else if (possible.Equals("companyadmin") || possible.Equals("companyuser"))
                {
                    // companyadmin and companyuser are tagged only with organizations whose Role
                    // equals that name. For example, G1 as companyadmin and G2 as companyuser give
                    // companyadmin [G1] and companyuser [G2].
                    var companyIds = new List<string>();
                    foreach (var org in companyAdminOrUser)
                    {
                        if (org.Value.Equals(possible))
                        {
                            companyIds.Add(org.Key);
                        }
                    }
                    var exisitingRoleMapWithoutTags = userRoleMaps.FirstOrDefault(x => x.RoleName == possible);
                    if (exisitingRoleMapWithoutTags == null)
                    {
                        PrepareToInsertUserRoleMap(user, possible, companyIds, true);
                    }
                    else
                    {
                        exisitingRoleMapWithoutTags.Tags = companyIds.ToArray();
                        PrepareToUpdateUserRoleMapWithTags(exisitingRoleMapWithoutTags);
                    }
                }
            }
            // Inserts and updates are sent in one batch each, and only when their queue is not
            // empty.
            if (userRoleMapsToInsert.Count() > 0)
            {
                await _requestRepository.InsertRoleMapDetails(userRoleMapsToInsert);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - AssureOrganizationPlacementInUserRoleMap -- Insert RoleMaps To Update -- Insert Count -- {userRoleMapsToInsert.Count()}");
            }
            if (userRoleMapsToUpdate.Count() > 0)
            {
                await _requestRepository.UpdateRoleMapDetails(userRoleMapsToUpdate);
                _command.ProcessTrackingInHandler.Add($"{DateTime.Now} - AssureOrganizationPlacementInUserRoleMap -- Existing RoleMaps To Update -- Insert Count -- {userRoleMapsToUpdate.Count()}");
            }
            return true;
        }

        /// <summary>
        /// Queues a new role map for the user with a new GUID, UTC timestamps and the current
        /// tenant. Tags are the given names only when tagRequired is true, otherwise empty. Nothing
        /// is written until the queue is flushed.
        /// </summary>
        private void PrepareToInsertUserRoleMap(User user, string roleName, List<string> tagNames, bool tagRequired)
        {
            var userRoleMapsForInsert = new UserRoleMap()
            {
                ItemId = Guid.NewGuid().ToString(),
                CreateDate = DateTime.UtcNow,
                CreatedBy = string.Empty,
                Language = "en-US",
                LastUpdateDate = DateTime.UtcNow,
                RoleId = null,
                RoleName = roleName,
                LastUpdatedBy = "Off",
                TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                UserId = user.ItemId,
                UserName = user.UserName,
                Tags = tagRequired ? tagNames.ToArray() : Array.Empty<string>(),
            };
            userRoleMapsToInsert.Add(userRoleMapsForInsert);
        }

        /// <summary>
        /// The caller has already changed the map's tags; this only queues the same object for the
        /// batch update.
        /// </summary>
        private void PrepareToUpdateUserRoleMapWithTags(UserRoleMap userRoleMap)
        {
            userRoleMapsToUpdate.Add(userRoleMap);
        }
    }
}
