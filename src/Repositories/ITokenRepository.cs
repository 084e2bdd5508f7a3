/*
 * Defines asynchronous access to single sign-on configuration and organizations, both scoped by
 * tenant id, and to external signup records looked up by email.
 */
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface ITokenRepository
    {
        Task<SsoConfiguration> GetDalsalixAppSsoConfiguration(string itemId, string tenantId);
        Task<ArcCompany> GetOrganization(string organizationId, string tenantId);
        Task<SignupToDalsalixAppFromExteranlSource> GetSignupToDalsalixAppFromExteranlSource(string email);
        Task<bool> SaveSignupToDalsalixAppFromExteranlSource(SignupToDalsalixAppFromExteranlSource payload);
        /// <summary>
        /// Takes only a date, with no email or id.
        /// </summary>
        Task<bool> UpdateSignupToDalsalixAppFromExteranlSource(DateTime date);
        /// <summary>
        /// Takes a list of package ids and a bool value.
        /// </summary>
        Task<bool> UpdateSignupToDalsalixAppFromExteranlSourcePayment(List<string> packageIds, bool value);
    }
}
