/*
 * BlocksEvent subclass carrying a document id, an organization id and a document status held as an
 * integer.
 */
using Dalsalix.Ecap.Campaign.Service.Entity;
using DalsalixBlocks.Genesis.Framework.Bus.Contracts.Event;

namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    public class FreeAppEvent: BlocksEvent
    {
        public string DocumentId { get; set; }
        public string OrganizationId { get; set; }
        public int DocumentStatus { get; set; }
    }
}
