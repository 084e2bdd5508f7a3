/*
 * Copies a workflow under a newly generated instance id by calling the request repository in three
 * steps. The first step copies the workflow entity. The email templates are copied next. The
 * workflow log is copied last and receives the string map that the template copy returned. If the
 * entity copy fails, nothing else is copied and the caller gets a response marked with Error.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy;

using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class SkipWorkFlowDomainService
    {
        private readonly IRequestRepository _requestRepository;
        private readonly ILogger<SkipWorkFlowDomainService> _logger;
        private readonly WorkflowInstanceActivityLog _workflowInstanceActivityLog;
        private readonly WorkflowInstence _workflowInstence;
        public SkipWorkFlowDomainService(IRequestRepository arcBusinessRepository, ILogger<SkipWorkFlowDomainService> logger, WorkflowInstence workflowInstence, WorkflowInstanceActivityLog workflowInstanceActivityLog)
        {
            _workflowInstanceActivityLog = workflowInstanceActivityLog;
            _workflowInstence = workflowInstence;
            _requestRepository = arcBusinessRepository;
            _logger = logger;
        }
        ///Create Copy
        public async Task<SkipWorkFlowResponse> ProcessAsync(SkipWorkFlowCommand command)
        {
            SkipWorkFlowResponse response = new SkipWorkFlowResponse();
            response.WorkFlowId = command.WorkFlowId;
            // The new GUID is set before copying so every repository step sees the same instance
            // id through the shared response object.
            response.WorkFlowInstanceId = Guid.NewGuid().ToString();

            if (await CopyWorkFlowEntity(command, response))
            {
                // Templates must be copied before the log, whose copy takes their returned map.
                var emailTempletResults = await CopyEmailTemplet(command, response);
                // The repository's returned response is passed back, not the local one.
                return await CopyWorkFlowLog(command, response, emailTempletResults);
            }
            // Both ids are set to Error, so callers detect failure by checking for that value.
            return new SkipWorkFlowResponse()
            {
                WorkFlowId = "Error",
                WorkFlowInstanceId = "Error"
            };


        }
        private async Task<Dictionary<string, string>> CopyEmailTemplet(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse)
        {
            return await _requestRepository.CopyEmailTemplet(command, skipWorkFlowResponse);
        }

        private async Task<SkipWorkFlowResponse> CopyWorkFlowLog(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse, Dictionary<string, string> guidValues)
        {
            return await _requestRepository.CopyWorkFlowLog(command, skipWorkFlowResponse, guidValues);
        }

        private async Task<bool> CopyWorkFlowEntity(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse)
        {
            return await _requestRepository.CopyWorkFlowEntity(command, skipWorkFlowResponse);
        }



    }
}
