/*
 * Returns e-signature email templates. The command is logged as JSON and then passed unchanged to
 * the template repository's GetEsigEmailTemplet, whose result is returned as is.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetEmailTempletCommandHandler : ICommandHandler<GetEmailTempletCommand, GetEmailTempletResponse>
    {
        private readonly ITemplateRepositoy _templateRepository;
        /// <summary>
        /// The logger's category is the response type rather than the handler, so these entries are
        /// grouped under that type's name.
        /// </summary>
        private readonly ILogger<GetEmailTempletResponse> _logger;

        public GetEmailTempletCommandHandler(ITemplateRepositoy templateRepositoy, ILogger<GetEmailTempletResponse> logger)
        {
            _templateRepository = templateRepositoy;
            _logger = logger;
        }

        public GetEmailTempletResponse Handle(GetEmailTempletCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<GetEmailTempletResponse> HandleAsync(GetEmailTempletCommand command)
        {
            // Unlike the by-id handler, this message is built by string interpolation, so the
            // values are baked into the text instead of being passed as separate log properties.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            return await _templateRepository.GetEsigEmailTemplet(command);
        }
    }
}
