/*
 * Processes an external signup command and returns a message together with a success flag as a
 * tuple.
 */
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public interface IExternalSignupService
{
    Task<(string message, bool success)> Process(ExternalSignupCommand command);
}
