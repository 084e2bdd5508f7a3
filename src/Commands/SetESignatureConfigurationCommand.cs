/*
 * Sends a list of e-signature configurations to store; the response returns one status flag.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SetESignatureConfigurationCommand
    {
        public List<ESignatureConfiguration> ESignatureConfigurations { get; set; }
    }

    public class SetESignatureConfigurationResponse
    {
        public bool Status { get; set; }
    }
}
