/*
 * Contract for adjust operations: running an adjust command that returns a response, a synchronous
 * validity check, and a per-user adjustment that reports success.
 */
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Obsolete.Adjust;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories;

public interface IAdjustRepository
{
    Task<AdjustResponse> Adjust(AdjustCommand adjustCommand);
    bool IsValid();
    Task<bool> AdjustUser(AdjustUserCommand command);
}
