/*
 * Resolves the job handler for an identifier string.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers;

public interface IJobHandlerFactory
{
    IJobHandler GetHandler(string identifier);
}
