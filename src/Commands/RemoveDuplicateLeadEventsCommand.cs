/*
 * Passes event ids as a single string, not as a list.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class RemoveDuplicateLeadEventsCommand
    {
        public string EventIds { get; set; }
    }
}
