/*
 * Logs an incoming email-template command and hands it unchanged to the repository, whose result
 * becomes the handler's response directly.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class SetEmailTempletCommandHandler : ICommandHandler<SetEmailTempletCommand, SetEmailTempletResponse>
    {
        private readonly IESingatureRepository _eSingatureRepository;
        private readonly ILogger<SetEmailTempletCommandHandler> _logger;

        public SetEmailTempletCommandHandler(IESingatureRepository eSingatureRepository, ILogger<SetEmailTempletCommandHandler> logger)
        {
            _eSingatureRepository = eSingatureRepository;
            _logger = logger;
        }

        /// <summary>
        /// Synchronous entry point that blocks on HandleAsync and returns its result.
        /// </summary>
        public SetEmailTempletResponse Handle(SetEmailTempletCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<SetEmailTempletResponse> HandleAsync(SetEmailTempletCommand command)
        {
            // Logs the whole serialized command with the type and method name before delegating,
            // so each request is recorded even if the repository call fails.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            return await _eSingatureRepository.SetEsigEmailTemplet(command);
        }
    }
}
