/*
 * Runs a scheduled job from its event command, passed as a string.
 */
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers;

public interface IJobHandler
{
    Task Handle(string scheduledEventCommand);
}
