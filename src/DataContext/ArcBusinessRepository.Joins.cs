/*
 * Serves e-signature and user-role lookups against the tenant's MongoDB collections: login-link
 * checks, organization role maps, persons and leads by email, email templates, e-signature
 * configurations, per-owner document statistics and a paged person search. Organization scope
 * comes either from arguments or from the current security context. Writes use ReplaceOneAsync
 * with upsert, or AddToSet, so repeating a call adds no duplicate by ItemId or role.
 */
using System.Text.RegularExpressions;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;

/// <summary>
/// The members of IArcBusinessRepository and IESingatureRepository that no other piece of
/// ArcBusinessRepository holds.
/// </summary>
public partial class ArcBusinessRepository : IESingatureRepository
{

    /// <summary>
    /// Checks the login link and the user behind it, as SizeUserRole does; a missing link or user
    /// yields Sized = false.
    /// </summary>
    public async Task<SizePasswordResponse> SizePassword(SizePasswordCommand sizePasswordCommand)
    {
        var loginLink = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<LogInLink>(nameof(LogInLink) + "s")
            .Find(x => x.ItemId == sizePasswordCommand.LinkId).FirstOrDefaultAsync();
        // The null check skips GetUser when no link is found, so a missing link and a missing user
        // end in the same failed response.
        var user = loginLink == null ? null : await GetUser(loginLink.UserId);
        return user == null ? new SizePasswordResponse { Sized = false, Info = "Error" } : new SizePasswordResponse { Sized = true };
    }

    /// <summary>
    /// True when the user already has a role map of this organization (admin_, company_ or user_).
    /// </summary>
    public async Task<bool> CheckOrganizationSpecificRoleExist(string userId, string organizationId)
    {
        // For organizationId "o1" the names are admin_o1, company_o1 and user_o1; AnyAsync stops
        // at the first matching map.
        var roleNames = new[] { $"admin_{organizationId}", $"company_{organizationId}", $"user_{organizationId}" };
        return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
            .Find(x => x.UserId == userId && roleNames.Contains(x.RoleName)).AnyAsync();
    }

    /// <summary>
    /// Role names of the user whose Tags do not include the organization of the current security
    /// context.
    /// </summary>
    public async Task<List<string>> GetUserRolesOfOtherOrganization(string userId)
    {
        // The organization comes from the caller's security context, not from an argument, so
        // results for the same userId differ per caller.
        var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
        // Filtering runs in the database and only RoleName is picked in memory; a role name held
        // by several maps appears once per map.
        return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
            .Find(x => x.UserId == userId && !x.Tags.Contains(organizationId)).ToListAsync()).Select(x => x.RoleName).ToList();
    }

    public Task<Person> GetPersonByEmail(string email)
    {
        // Exact, case-sensitive email match; returns null when no person has it, and the first
        // found when several do.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<Person>(nameof(Person) + "s")
            .Find(x => x.Email == email).FirstOrDefaultAsync();
    }

    public Task<ArcLead> GetLeadByEmail(string email, string organizationId)
    {
        // A lead of another organization with the same email is not returned.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcLead>(nameof(ArcLead) + "s")
            .Find(x => x.OrganizationId == organizationId && x.Emails.Any(e => e.Email == email)).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Adds the external signatory role to the person and returns its id.
    /// </summary>
    public async Task<string> UpdatePersonForEsignature(string itemId)
    {
        // AddToSet leaves Roles unchanged when esigexternal is already there, so repeated calls
        // add nothing; the id is returned even when no person matched.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<Person>(nameof(Person) + "s")
            .UpdateOneAsync(x => x.ItemId == itemId, Builders<Person>.Update.AddToSet(x => x.Roles, "esigexternal"));
        return itemId;
    }

    /// <summary>
    /// Saves the template under its name, organization and language: an existing one is updated,
    /// otherwise a new one is stored. As GetEsigEmailTemplet reads it, only a global admin may name
    /// another organization.
    /// </summary>
    public async Task<SetEmailTempletResponse> SetEsigEmailTemplet(SetEmailTempletCommand command)
    {
        var context = _securityContextProvider.GetSecurityContext();
        // A caller without the globaladmin role writes to their own organization, whatever
        // OrganizationId the command carries.
        var organizationId = context.Roles.Contains("globaladmin") ? command.OrganizationId : context.OrganizationId;
        var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<EmailTemplate>(nameof(EmailTemplate) + "s");
        // Name, organization and language together form the lookup key; when nothing matches, a
        // new template gets a fresh Guid ItemId and those three values.
        var template = await collection.Find(x => x.Name == command.Name && x.OrganizationId == organizationId && x.Language == command.Language).FirstOrDefaultAsync()
                       ?? new EmailTemplate { ItemId = Guid.NewGuid().ToString(), Name = command.Name, OrganizationId = organizationId, Language = command.Language };
        // Only the content fields are overwritten, so an existing template keeps its ItemId and
        // key.
        template.ImageId = command.ImageId;
        template.ImageUrl = command.ImageUrl;
        template.TemplateSubject = command.TemplateSubject;
        template.TemplateBody = command.TemplateBody;
        template.JsonContent = command.JsonContent;
        await collection.ReplaceOneAsync(x => x.ItemId == template.ItemId, template, new ReplaceOptions { IsUpsert = true });
        return new SetEmailTempletResponse { ItemId = template.ItemId };
    }

    public Task<List<ESignatureConfiguration>> GetESignatureConfigurations(string organizationId)
    {
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ESignatureConfiguration>(nameof(ESignatureConfiguration) + "s")
            .Find(x => x.OrganizationId == organizationId).ToListAsync();
    }

    public async Task<bool> SetESignatureConfigurations(List<ESignatureConfiguration> eSignatureConfiguration)
    {
        var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ESignatureConfiguration>(nameof(ESignatureConfiguration) + "s");
        // One replace per configuration, inserting those whose ItemId is not stored; an empty list
        // writes nothing and still returns true.
        foreach (var configuration in eSignatureConfiguration)
        {
            await collection.ReplaceOneAsync(x => x.ItemId == configuration.ItemId, configuration, new ReplaceOptions { IsUpsert = true });
        }
        return true;
    }

    public Task<ArcCompany> GetOrganization(string itemId)
    {
        // Delegates to GetArcCompanyForLead with the same id.
        return GetArcCompanyForLead(itemId);
    }

    /// <summary>
    /// The organization's e-signature documents, grouped by the email of their owner.
    /// </summary>
    public async Task<List<EsignatureOrgWiseStatisticsDocument>> GetEsignatureSatistics(string orgId)
    {
        // Loads every document of the organization into memory from the collection named
        // Documents, which does not follow the type-plus-s naming.
        var documents = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<Entities.DocumentS>("Documents").Find(x => x.OrganizationId == orgId).ToListAsync();
        // Documents with no owner or no owner email fall into one group with a null key, and null
        // file or signatory arrays count as 0. For three documents, two with owner email A and one
        // with no owner, the result has two entries with TotalContracts 2 and 1.
        return documents.GroupBy(x => x.DocumentOwner?.Email).Select(g => new EsignatureOrgWiseStatisticsDocument
        {
            DocumentOwner = g.Key,
            TotalContracts = g.Count(),
            Statistics = g.Select(d => new EsignatureOrgWiseStatisticsDocumentInfo
            {
                CreateDate = d.CreateDate,
                TotalFiles = d.DocumentFiles?.Length ?? 0,
                TotalSignatories = d.Signatories?.Length ?? 0,
                Status = d.DocumentStatus.ToString(),
                SignatureClass = d.SignatureClass.ToString()
            }).ToList()
        }).ToList();
    }

    /// <summary>
    /// One page of the persons of the caller's organization whose email or display name contains
    /// the filter text (case-insensitive).
    /// </summary>
    public async Task<GetUsersForEsignatureResponse> GetUsersForEsignature(GetUsersForEsignatureCommand command)
    {
        var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
        var builder = Builders<Person>.Filter;
        // The base filter keeps only persons whose OrganizationList has an entry for the caller's
        // organization.
        var filter = builder.ElemMatch(x => x.OrganizationList, y => y.OrganizationId == organizationId);
        if (!string.IsNullOrWhiteSpace(command.Filter?.Email))
            filter &= builder.Regex(x => x.Email, new MongoDB.Bson.BsonRegularExpression(Regex.Escape(command.Filter.Email), "i"));
        if (!string.IsNullOrWhiteSpace(command.Filter?.DisplayName))
            filter &= builder.Regex(x => x.DisplayName, new MongoDB.Bson.BsonRegularExpression(Regex.Escape(command.Filter.DisplayName), "i"));
        // SortOrder 1 sorts ascending and any other value descending, on the field named by
        // SortProperty.
        var sort = command.SortOrder == 1 ? Builders<Person>.Sort.Ascending(command.SortProperty) : Builders<Person>.Sort.Descending(command.SortProperty);
        var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<Person>(nameof(Person) + "s");
        // TotalCount counts all matches regardless of paging. Page is zero-based: Page 2 with
        // PageSize 10 skips 20 persons and returns the 21st to 30th, projected to
        // GetUsersForEsignatureDto.
        return new GetUsersForEsignatureResponse
        {
            TotalCount = await collection.CountDocumentsAsync(filter),
            Data = await collection.Find(filter).Sort(sort).Skip(command.Page * command.PageSize).Limit(command.PageSize)
                .Project(Builders<Person>.Projection.As<GetUsersForEsignatureDto>()).ToListAsync()
        };
    }
}
