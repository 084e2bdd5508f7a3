/*
 * Declares asynchronous changes and reads for feature, subscription and licensing settings, both
 * organization-specific and self-signup defaults.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.AppConfig;
using Dalsalix.Blocks.Business.Signature.Services.Commands.AppFeature;
using Dalsalix.Blocks.Business.Signature.Services.DTO.AppConfig;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Driver;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IFeatureRepository
    {
        Task<bool> AlterSelfSignupDefault(List<string> featuresIds);
        Task<bool> AlterOrganizationSubscription(AlterOrganizationSubscriptionCommand command);
        Task<GetOrganizationSubscriptionResponse> GetOrganizationSubscription(GetOrganizationSubscriptionCommand command);
        /// <summary>
        /// The command is optional and defaults to null, matching the member of the same name on
        /// IArcBusinessRepository.
        /// </summary>
        Task<List<ArcFeature>> GetArcFeatures(ArcFeatureCommand command = null);
        /// <summary>
        /// Returns the MongoDB driver's UpdateResult instead of a bool, so callers read the matched
        /// and modified counts themselves.
        /// </summary>
        Task<UpdateResult> AlterLicensing(AlterLicensingCommand command);
        Task<bool> AlterSelfSignupLicensing(List<string> appNames);
        Task<bool> AlterOrgSpecificFeature(AlterOrgSpecificFeatureCommand command);
    }
}
