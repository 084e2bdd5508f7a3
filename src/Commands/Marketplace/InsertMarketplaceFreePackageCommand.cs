namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Gives a new organization the free packages on behalf of the signed-up user.
    /// </summary>
    public class InsertMarketplaceFreePackageCommand
    {
        public string OrganizationId { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Returns the error text, or null when both ids are given.
        /// </summary>
        public string Validate()
        {
            if (string.IsNullOrWhiteSpace(OrganizationId)) return "OrganizationId is required";
            if (string.IsNullOrWhiteSpace(UserId)) return "UserId is required";
            return null;
        }
    }

    public class InsertMarketplaceFreePackageResponse
    {
        public string[] Errors { get; set; }
    }
}
