/*
 * Sends a list of feature licensing entries for an organization, with a flag to enable them for
 * all users; the response reports success.
 */
using Arc.Licensing.Management.Contracts;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AlterOrganizationSubscriptionCommand
    {
        public List<ArcFeatureLicensing> ArcFeatureLicensing { get; set; }
        public bool EnableForAllUser { get; set; }
    }

    public class AlterOrganizationSubscriptionResponse
    {
        public bool Success { get; set; }
    }
}
