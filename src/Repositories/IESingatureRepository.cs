/*
 * Declares asynchronous access for the e-signature area: person and lead lookup by email, adding
 * and editing signatory persons, email templates, per-organization configuration and statistics,
 * and user listing.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IESingatureRepository
    {
        Task<Person> GetPersonByEmail(string email);
        Task<ArcLead> GetLeadByEmail(string email, string organizationId);
        Task<bool> UpdateSignetories(string personId);
        /// <summary>
        /// Seven string parameters in a row mean that swapped arguments still compile, so callers
        /// should keep to this order.
        /// </summary>
        Task<string> AddPersonForEsignature(string email, string phone, string firstName, string lastName, string language, string itemId, string proposedUserId);
        Task<string> UpdatePersonForEsignature(string itemId);
        Task<string> EditPerson(string phone, string firstName, string lastName, string personId);
        /// <summary>
        /// Has the same signature as SizeUserRole on IArcBusinessRepository, so one class could
        /// implement both interfaces with a single method.
        /// </summary>
        Task<SizeUserRoleResponse> SizeUserRole(SizeUserRoleCommand sizeUserCommand);
        Task<SetEmailTempletResponse> SetEsigEmailTemplet(SetEmailTempletCommand updateEmailTempletCommand);
        Task<List<ESignatureConfiguration>> GetESignatureConfigurations(string organizationId);
        /// <summary>
        /// Takes the whole configuration list at once, not one item at a time.
        /// </summary>
        Task<bool> SetESignatureConfigurations(List<ESignatureConfiguration> eSignatureConfiguration);
        Task<ArcCompany> GetOrganization(string itemId);
        Task<List<EsignatureOrgWiseStatisticsDocument>> GetEsignatureSatistics(string orgId);
        Task<GetUsersForEsignatureResponse> GetUsersForEsignature(GetUsersForEsignatureCommand command);
    }
}
