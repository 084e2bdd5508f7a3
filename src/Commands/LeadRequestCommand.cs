/*
 * Carries a batch of leads for one company, with an enum choosing the request type.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class LeadRequestCommand
    {
        public List<TheLead> Leads { get; set; }
        public LeadRequestTypeCommandEnum RequestType { get; set; }
        public string CompanyId { get; set; }
    }
}
