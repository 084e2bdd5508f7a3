/*
 * Lists the lead ids whose contacts are to be deleted.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class DeleteContactsCommand
    {
        public IList<string> LeadIds { get; set; }
    }
}
