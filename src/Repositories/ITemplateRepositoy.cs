/*
 * Defines asynchronous email template lookups, one by command and one by template id.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface ITemplateRepositoy
    {
        Task<GetEmailTempletResponse> GetEsigEmailTemplet(GetEmailTempletCommand getEmailTempletCommand);
        Task<GetEmailTemplateByIdResponse> GetEsigEmailTemplateById(GetEmailTemplateByIdCommand getEmailTemplateByIdCommand);
    }
}
