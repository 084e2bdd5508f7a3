/*
 * Names an item and its subscribed feature ids, which default to an empty array rather than null;
 * the response reports success.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AlterOrgSpecificFeatureCommand
    {
        public string ItemId { get; set; }
        public string[] SubscribedFeatureId { get; set; } = new string[] { };
    }

    public class AlterOrgSpecificFeatureResponse
    {
        public bool Success { get; set; }
    }
}
