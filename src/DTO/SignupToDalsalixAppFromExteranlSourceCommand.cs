/*
 * Input types for signing up from an external source: the command carries a SignUpUser and a
 * SignUpOrganization plus an external source id, while the package detail and region types
 * alongside hold priced feature items and country and currency codes.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class ExternalPackageDetail
    {
        public string ItemId { get; set; }
        public string FeatureName { get; set; }
        public double Price { get; set; }
        public int Quentity { get; set; }
    }

    public class ExternalSignupRegion
    {
        public string CountryCode { get; set; }
        public string CurrencyCode { get; set; }
        
    }

    public class SignUpOrganization
    {
        public string Name { get; set; }
        public string Timezone { get; set; }
        public string PreferredLanguage { get; set; }
        public string[] MetaTags { get; set; }
        
    }

    public class SignupToDalsalixAppFromExteranlSourceCommand
    {
        public SignUpUser User { get; set; }
        public SignUpOrganization Organization { get; set; }

        public string SignupToDalsalixAppFromExteranlSourceId { get; set; }
    }
}
