/*
 * Adds tags to a set of leads. It passes the command's LeadIds and Tags straight to the request
 * repository and returns that call's boolean result unchanged. Before the call it logs the handler
 * type, the method name, the local time and the whole command serialized as JSON.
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
    public class AddLabelToLeadsCommandHandler : ICommandHandler<AddLabelToLeadsCommand,bool>
    {
        private readonly ILogger<AddLabelToLeadsCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;

        public AddLabelToLeadsCommandHandler(ILogger<AddLabelToLeadsCommandHandler> logger, IRequestRepository requestRepository)
        {
            _logger = logger;
            _requestRepository = requestRepository;
        }

        /// <summary>
        /// Always throws, so only the async path can run this command.
        /// </summary>
        public bool Handle(AddLabelToLeadsCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> HandleAsync(AddLabelToLeadsCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            return await _requestRepository.AddLabelToLeads(command.LeadIds,command.Tags);
        }
    }
}
