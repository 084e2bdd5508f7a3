/*
 * Lists the feature ids and license app names to use as self-signup defaults; the response carries
 * only a success flag.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AlterSelfSignupDefaultCommand
    {
        public List<string> FeatureIds { get; set; }
        public List<string> LicenseAppNames { get; set; }
    }

    public class AlterSelfSignupDefaultResponse
    {
        public bool Success { get; set; }
    }
}
