/*
 * Sends an email payload using an access token and reports success as a boolean.
 */
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;

public interface IEmailService
{
    Task<bool> SendAsync(EmailPayload emailPayload, string accessToken);
}
