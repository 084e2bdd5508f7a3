/*
 * Reads e-signature email templates from the current tenant's EmailTemplates collection and copies
 * their fields into response objects. Both lookups limit the caller to their own organization from
 * the security context, unless the caller holds the globaladmin role. A global admin can name the
 * organization in the command for name lookups, and id lookups skip the organization filter
 * entirely. When nothing matches, an empty response is returned instead of null.
 */
using MongoDB.Driver;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public class TemplateRepositoy : ITemplateRepositoy
    {
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly ISecurityContextProvider _securityContextProvider;

        public TemplateRepositoy(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Picks the organization first: with "globaladmin" among the roles the command's
        /// OrganizationId is used, otherwise the caller's own, so a non-admin passing another
        /// organization's id still only searches their own.
        /// </summary>
        public async Task<GetEmailTempletResponse> GetEsigEmailTemplet(GetEmailTempletCommand getEmailTempletCommand)
        {
            var orgId = _securityContextProvider.GetSecurityContext().Roles.Contains("globaladmin") ? getEmailTempletCommand.OrganizationId : _securityContextProvider.GetSecurityContext().OrganizationId;


            // Name, organization and language must all match exactly, and only the first matching
            // document is used; no sort is applied.
            var emailTemplate = await (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<EmailTemplate>(nameof(EmailTemplate) + "s").FindAsync(x => x.Name == getEmailTempletCommand.Name && x.OrganizationId == orgId && x.Language == getEmailTempletCommand.Language)).FirstOrDefaultAsync();
            if (emailTemplate != null)
            {
                return new GetEmailTempletResponse
                {
                    ImageId = emailTemplate.ImageId,
                    Name = emailTemplate.Name,
                    ItemId = emailTemplate.ItemId,
                    ImageUrl = emailTemplate.ImageUrl,
                    TemplateBody = emailTemplate.TemplateBody,
                    TemplateSubject = emailTemplate.TemplateSubject,
                    JsonContent = emailTemplate.JsonContent
                };
            }

            // Callers get an empty object rather than null, so a miss shows up as unset fields
            // such as ItemId.
            return new GetEmailTempletResponse();
        }
        public async Task<GetEmailTemplateByIdResponse> GetEsigEmailTemplateById(GetEmailTemplateByIdCommand getEmailTemplateByIdCommand)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var orgId = securityContext.OrganizationId;
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<EmailTemplate>(nameof(EmailTemplate) + "s");
            // Global admins find a template by ItemId alone across organizations; everyone else
            // also needs its OrganizationId to equal their own.
            var emailTemplate = securityContext.Roles.Contains("globaladmin")
                ? await (await collection.FindAsync(x => x.ItemId == getEmailTemplateByIdCommand.ItemId)).FirstOrDefaultAsync()
                : await (await collection.FindAsync(x => x.ItemId == getEmailTemplateByIdCommand.ItemId && x.OrganizationId == orgId)).FirstOrDefaultAsync();
            if (emailTemplate != null)
            {
                // Unlike the name lookup, JsonContent is not copied here, so it stays unset in
                // this response.
                return new GetEmailTemplateByIdResponse
                {
                    ImageId = emailTemplate.ImageId,
                    Name = emailTemplate.Name,
                    ItemId = emailTemplate.ItemId,
                    ImageUrl = emailTemplate.ImageUrl,
                    TemplateBody = emailTemplate.TemplateBody,
                    TemplateSubject = emailTemplate.TemplateSubject,
                };
            }

            return new GetEmailTemplateByIdResponse();
        }
    }
}
