/*
 * Declares asynchronous checks that a REST function id exists, loads its definition and tests
 * whether given roles may run it.
 */
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.RestIntegration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IFunctionsRepository
    {
        Task<bool> FunctionIdExistsAsync(string functionId);
        Task<RestFunction> GetRestFunctionAsync(string functionId);
        Task<bool> HaveRolesAllowedToExecuteAsync(string functionId, IEnumerable<string> roles);
    }
}
