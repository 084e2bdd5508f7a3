/*
 * Declares a client that enqueues one integration message and returns nothing.
 */
using Dalsalix.Blocks.Business.Signature.Services.Contacts;

namespace Dalsalix.Ecap.RestIntegration.Driver
{
    public interface IEcapSyatemIntegrationServiceClient
    {
        void EnqueueIntegrationMessage(IntegrationMessage integrationMessage);
    }
}
