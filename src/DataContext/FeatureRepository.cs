/*
 * Reads and updates feature, licensing, person, user, role-map and company documents in the
 * tenant's MongoDB data context, where each collection is named after its entity type plus "s",
 * such as "ArcFeatures". The two self-signup methods first clear a flag on every ArcFeature and
 * then set it on the chosen ones, so the given list becomes the complete set.
 * AlterOrganizationSubscription upserts licensing records, turns licensed and unlicensed features
 * into organization-suffixed role names, and pushes or pulls those names on persons, users and
 * role maps. Each write is a separate call with no transaction, so an exception partway leaves the
 * earlier writes applied. Listing features is handed to the business repository.
 */
using System.Linq.Expressions;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;


namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;

public class FeatureRepository : IFeatureRepository
{
    /// <summary>
    /// Every method asks this provider for the tenant data context again for each collection it
    /// touches.
    /// </summary>
    private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
    /// <summary>
    /// Used only by GetArcFeatures, which forwards to it.
    /// </summary>
    private readonly IArcBusinessRepository _arcBusinessRepository;

    public FeatureRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, IArcBusinessRepository arcBusinessRepository)
    {
        _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
        _arcBusinessRepository = arcBusinessRepository;
    }

    /// <summary>
    /// Makes the given ItemIds the only default features and returns whether any of them exists.
    /// </summary>
    public async Task<bool> AlterSelfSignupDefault(List<string> featuresIds)
    {
        // Clearing every document first is what removes the default flag from features left out of
        // the list; skipping it would leave old defaults set.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcFeature>(typeof(ArcFeature).Name + "s")
                .UpdateManyAsync(Builders<ArcFeature>.Filter.Empty, Builders<ArcFeature>.Update.Set(x => x.IsDefault, false));

        var res2 = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcFeature>(typeof(ArcFeature).Name + "s")
                .UpdateManyAsync(
                                    Builders<ArcFeature>.Filter.In(x => x.ItemId, featuresIds),
                                    Builders<ArcFeature>.Update.Set(x => x.IsDefault, true)
                    );

        // Since the first update set every flag to false, each match here counts as modified, so
        // the result is true exactly when at least one ItemId matched; an empty list clears all
        // defaults and returns false.
        if (res2.ModifiedCount > 0) { return true; }
        return false;
    }

   


    /// <summary>
    /// Same two-step pattern as AlterSelfSignupDefault, but features are chosen by AppName and the
    /// flag is IsLicensingEnable, so every feature of a listed app is enabled.
    /// </summary>
    public async Task<bool> AlterSelfSignupLicensing(List<string> appNames)
    {
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcFeature>(typeof(ArcFeature).Name + "s")
                .UpdateManyAsync(Builders<ArcFeature>.Filter.Empty, Builders<ArcFeature>.Update.Set(x => x.IsLicensingEnable, false));

        var res2 = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcFeature>(typeof(ArcFeature).Name + "s")
                .UpdateManyAsync(
                                    Builders<ArcFeature>.Filter.In(x => x.AppName, appNames),
                                    Builders<ArcFeature>.Update.Set(x => x.IsLicensingEnable, true)
                    );

        // True when at least one feature has a listed AppName; an empty list disables licensing on
        // every feature and returns false.
        if (res2.ModifiedCount > 0) { return true; }
        return false;
    }

    /// <summary>
    /// Syncs an organization's licensing records and then grants or revokes the matching
    /// organization-scoped roles.
    /// </summary>
    public async Task<bool> AlterOrganizationSubscription(AlterOrganizationSubscriptionCommand command)
    {
        var persons = new List<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>();
        var users = new List<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>();

        // Only the first entry's OrganizationId is used for the person lookup, the role suffixes
        // and the role-map tags; with no entries it is null.
        var organizationId = command.ArcFeatureLicensing.Select(x => x.OrganizationId).FirstOrDefault();

        // Persons are read before any role change, so the admin check further down sees their
        // roles as they were when the call began.
        persons = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                                .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person).Name + "s")
                                                .Find(Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Filter
                                                .ElemMatch(x => x.OrganizationList, o => o.OrganizationId == organizationId))
                                                .ToListAsync();


        // Users are picked by matching their ItemId to the CreatedBy value of the persons found
        // above.
        users = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User).Name + "s")
                                               .Find(Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.In(x => x.ItemId, persons.Select(p => p.CreatedBy)))
                                               .ToListAsync();

        // Each entry is upserted by ItemId; existing documents keep any field not named in the Set
        // list, and a missing one is inserted.
        foreach (var licensing in command.ArcFeatureLicensing)
        {
            var filter = Builders<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>.Filter.Eq(x => x.ItemId, licensing.ItemId);
            var update = Builders<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>.Update
                                .Set(x => x.AllowedRoleIds, licensing.AllowedRoleIds)
                                .Set(x => x.AllowedUserIds, licensing.AllowedUserIds)
                                .Set(x => x.CanOverUse, licensing.CanOverUse)
                                .Set(x => x.ExpiryDate, licensing.ExpiryDate)
                                .Set(x => x.HasExpiryDate, licensing.HasExpiryDate)
                                .Set(x => x.IsLicensed, licensing.IsLicensed)
                                .Set(x => x.IsLimitEnable, licensing.IsLimitEnable)
                                .Set(x => x.OverUseLimit, licensing.OverUseLimit)
                                .Set(x => x.RolePermissionRequired, licensing.RolePermissionRequired)
                                .Set(x => x.Usage, licensing.Usage)
                                .Set(x => x.UsageLimit, licensing.UsageLimit)
                                .Set(x => x.UserPermissionRequired, licensing.UserPermissionRequired)
                                .Set(x => x.IsLicensingEnable, licensing.IsLicensingEnable);

            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>(typeof(global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing).Name + "s")
                                               .UpdateOneAsync(filter, update, new UpdateOptions { IsUpsert = true });
        }

        var featuresToPull = command.ArcFeatureLicensing.Where(x => x.IsLicensed == false).Select(x => x.FeatureId).ToList();

        var featuresToPush = command.ArcFeatureLicensing.Where(x => x.IsLicensed == true).Select(x => x.FeatureId).ToList();

       
        var rarcFeatures = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<ArcFeature>(typeof(ArcFeature).Name + "s")
                                               .FindAsync(x => featuresToPull.Contains(x.FeatureId));

        // Role names join the feature's RoleName with the organization id, e.g. RoleName "invoice"
        // and organization "org1" give "invoice_org1".
        var roleToPull = rarcFeatures.ToList().Select(x => x.RoleName + "_" + organizationId).ToList();

        rarcFeatures = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<ArcFeature>(typeof(ArcFeature).Name + "s")
                                               .FindAsync(x => featuresToPush.Contains(x.FeatureId));

        var roleToPush = rarcFeatures.ToList().Select(x => x.RoleName + "_" + organizationId).ToList();

        // With EnableForAllUser the new roles go to every person found; otherwise only to those
        // already holding "admin_" plus the organization id, e.g. "admin_org1".
        var personsAdmin = command.EnableForAllUser ? persons : persons.Where(x => x.Roles.Contains("admin" + "_" + organizationId)).ToList();

        var filterPersonAdmin = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Filter.In(x => x.ItemId, personsAdmin.Select(x => x.ItemId).ToList());

        var filterPersonAll = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Filter.In(x => x.ItemId, persons.Select(x => x.ItemId).ToList());

        // Pulling the roles before pushing them keeps each person from holding a second copy when
        // the method runs again.
        var updatePesonRole = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Update.PullAll(x => x.Roles, roleToPush);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person).Name + "s")
                                              .UpdateManyAsync(filterPersonAdmin, updatePesonRole);

        var updatePesonRole2 = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Update.PushEach(x => x.Roles, roleToPush);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person).Name + "s")
                                              .UpdateManyAsync(filterPersonAdmin, updatePesonRole2);

        // Revoked roles are pulled from every person of the organization, not only admins; because
        // this runs after the push, a name in both lists ends up removed.
        var updatePesonRole3 = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Update.PullAll(x => x.Roles, roleToPull);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person).Name + "s")
                                              .UpdateManyAsync(filterPersonAll, updatePesonRole3);

        // Users follow the same admin-or-all choice, pull-then-push order and final pull as
        // persons.
        var usersAdmin = command.EnableForAllUser ? users : users.Where(x => x.Roles.Contains("admin" + "_" + organizationId)).ToList();

        var filterUserAdmin = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.In(x => x.ItemId, usersAdmin.Select(x => x.ItemId).ToList());

        var filterUserAll = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.In(x => x.ItemId, users.Select(x => x.ItemId).ToList());

        var updateUserRole = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Update.PullAll(x => x.Roles, roleToPush);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User).Name + "s")
                                               .UpdateManyAsync(filterUserAdmin, updateUserRole);

        var updateUserRole2 = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Update.PushEach(x => x.Roles, roleToPush);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User).Name + "s")
                                               .UpdateManyAsync(filterUserAdmin, updateUserRole2);

        var updateUserRole3 = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Update.PullAll(x => x.Roles, roleToPull);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User).Name + "s")
                                               .UpdateManyAsync(filterUserAll, updateUserRole3);

        // Role maps whose name is a revoked role lose the organization id from Tags; maps with a
        // null Tags field are skipped by the Ne filter.
        var filterUserRole = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.In(x => x.RoleName, roleToPull)
                                                                & Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.Ne(x => x.Tags, null);

        var updateUserRoleMap = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Update.Pull(x => x.Tags, organizationId);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap).Name + "s")
                                               .UpdateManyAsync(filterUserRole, updateUserRoleMap);

        // Role maps for granted roles get the organization id appended to Tags, again only where
        // Tags is not null.
        var filterUserRole2 = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.In(x => x.RoleName, roleToPush)
                                                                & Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.Ne(x => x.Tags, null);

        var updateUserRoleMap2 = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Update.Push(x => x.Tags, organizationId);

        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap).Name + "s")
                                               .UpdateManyAsync(filterUserRole2, updateUserRoleMap2);


        // The result is true whenever no call threw; it does not report how many documents
        // changed.
        return true;
    }


    /// <summary>
    /// Returns every licensing record for the organization; an unknown id yields an empty list.
    /// </summary>
    public async Task<GetOrganizationSubscriptionResponse> GetOrganizationSubscription(GetOrganizationSubscriptionCommand command)
    {
        var arc = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                               .GetCollection<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>(typeof(global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing).Name + "s")
                                               .FindAsync(x => x.OrganizationId == command.OrganizationId);

        return new GetOrganizationSubscriptionResponse
        { ArcFeatureLicensings = arc.ToList() };
    }

  

    /// <summary>
    /// A null command is passed straight to the business repository.
    /// </summary>
    public Task<List<ArcFeature>> GetArcFeatures(ArcFeatureCommand command = null) => _arcBusinessRepository.GetArcFeatures(command);


    /// <summary>
    /// Sets IsLicensingEnable on every licensing record of the organization, optionally narrowed by
    /// app and feature, and returns the driver's result so callers can read matched and modified
    /// counts.
    /// </summary>
    public async Task<UpdateResult> AlterLicensing(AlterLicensingCommand command)
    {
        var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                .GetCollection<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>(typeof(global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing).Name + "s");

        var filter = Builders<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>.Filter
                        .Eq(x => x.OrganizationId, command.OrganizationId);

        // Blank or whitespace filters are ignored, e.g. AppName "" with FeatureId "f1" matches on
        // organization and FeatureId only.
        if (!string.IsNullOrWhiteSpace(command.AppName))
        {
            filter &= Builders<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>.Filter.Eq(x => x.AppName, command.AppName);
        }

        if (!string.IsNullOrWhiteSpace(command.FeatureId))
        {
            filter &= Builders<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>.Filter.Eq(x => x.FeatureId, command.FeatureId);
        }

        var update = Builders<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>.Update
                         .Set(x => x.IsLicensingEnable, command.IsLicensingEnable);

        // UpdateMany is used because without the optional filters one organization can have many
        // records.
        var updateResult = await collection.UpdateManyAsync(filter, update);
        return updateResult;
    }

   

    /// <summary>
    /// Replaces the SubscribedFeatureId of the company whose ItemId matches the command.
    /// </summary>
    public async Task<bool> AlterOrgSpecificFeature(AlterOrgSpecificFeatureCommand command)
    {
        var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCompany>(typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCompany).Name + "s");

        var filter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCompany>.Filter
                        .Eq(x => x.ItemId, command.ItemId);

        var update = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCompany>.Update
                         .Set(x => x.SubscribedFeatureId, command.SubscribedFeatureId);

        var updateResult = await collection.UpdateOneAsync(filter, update);
        // Acknowledgement only confirms the server accepted the write, so this is true even when
        // no company matched.
        return updateResult.IsAcknowledged;
    }
}
