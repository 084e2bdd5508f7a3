/*
 * Pairs a list of lead ids with the tags to add to them.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AddLabelToLeadsCommand
    {
        public IList<string> LeadIds { get; set; }
        public IList<string> Tags { get; set; }
    }
}
