/*
 * Carries a request to create several package details under one main feature, region, period and
 * marketplace configuration. The response returns the ids of the created packages or the
 * validation errors.
 */
using FluentValidation.Results;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.Package;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Defines new packages of one main feature for one region and period ("Monthly" or "Yearly").
    /// </summary>
    public class InsertPackageDetailsCommand
    {
        public string Region { get; set; }
        public string Period { get; set; }
        public string MainFeatureId { get; set; }
        public string MarketplaceConfigurationId { get; set; }
        public List<InsertPackageDetail> PackageDetails { get; set; }
    }

    public class InsertPackageDetailsResponse : CommandResponse
    {
        public InsertPackageDetailsResponse() { }

        /// <summary>
        /// Builds a failed response from FluentValidation results through the base CommandResponse
        /// constructor.
        /// </summary>
        public InsertPackageDetailsResponse(ValidationResult validationResult) : base(validationResult) { }

        public List<string> PackageIds { get; set; }
    }
}
