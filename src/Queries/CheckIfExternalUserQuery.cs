/*
 * Query carrying the organization id whose marketplace subscriptions are checked.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Queries
{
    public class CheckIfExternalUserQuery
    {
        public string OrganizationId { get; set; }
    }
}
