/*
 * Fetches one e-signature email template. HandleAsync logs the command and returns whatever the
 * template repository's GetEsigEmailTemplateById produces for the whole command; no validation or
 * mapping happens here.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;


namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetEmailTemplateByIdCommandHandler : ICommandHandler<GetEmailTemplateByIdCommand, GetEmailTemplateByIdResponse>
    {
        private readonly ITemplateRepositoy _templateRepositoy;
        private readonly ILogger<GetEmailTemplateByIdResponse> _logger;

        public GetEmailTemplateByIdCommandHandler(ITemplateRepositoy templateRepositoy, ILogger<GetEmailTemplateByIdResponse> logger)
        {
            _templateRepositoy = templateRepositoy;
            _logger = logger;
        }

        /// <summary>
        /// Synchronous handling is unsupported and throws NotSupportedException; use HandleAsync.
        /// </summary>
        public GetEmailTemplateByIdResponse Handle(GetEmailTemplateByIdCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<GetEmailTemplateByIdResponse> HandleAsync(GetEmailTemplateByIdCommand command)
        {
            // Uses a structured message template with named placeholders, so the type name, method
            // name, time and JSON-serialized command reach the logger as separate properties
            // rather than one preformatted string.
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod()!.DeclaringType!.FullName, MethodBase.GetCurrentMethod()!.Name, DateTime.Now, JsonConvert.SerializeObject(command));

            return await _templateRepositoy.GetEsigEmailTemplateById(command);
        }
    }
}
