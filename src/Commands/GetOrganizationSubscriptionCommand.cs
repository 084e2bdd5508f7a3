/*
 * Asks for one organization's feature licensing; the response list is not initialized and stays
 * null until filled.
 */
using Arc.Licensing.Management.Contracts;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class GetOrganizationSubscriptionCommand
    {
        public string OrganizationId { get; set; }
    }

    public class GetOrganizationSubscriptionResponse
    {
        public List<ArcFeatureLicensing> ArcFeatureLicensings { get; set; }
    }
}
