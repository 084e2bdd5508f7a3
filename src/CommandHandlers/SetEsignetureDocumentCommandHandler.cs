using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using System.Net.Http.Headers;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Adhoc;
using System.IO;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

/// <summary>
/// Creates an e-signature document through a fixed sequence of remote calls that share one
/// generated id. The steps are: create a workflow instance, upload each file, register the
/// document, run the workflow with a draft entity, add each signatory, and run the workflow again
/// to start signing.
/// </summary>
public class SetEsignetureDocumentCommandHandler : ICommandHandler<SetEsignetureDocumentCommand, SetEsignetureDocumentResponse>
{
    private readonly ICommandHandler<SetSignatoriesCommand, SetSignatoriesRespose> setSignatoriesCommandHandler;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly StorageHelper storageHelperService;
    private readonly IServiceClient _serviceClient;
    private readonly AccessTokenProvider tokenProvider;
    private readonly ILogger<SetEsignetureDocumentCommandHandler> _logger;
    private readonly string workflowServiceBaseUrl;
    private readonly string priveTecServiceBaseUrl;
    private readonly string workflowServiceVersion;
    private readonly string priveTecServiceVersion;
    private readonly string workflowId;
    private readonly string eSignetureType;

    public SetEsignetureDocumentCommandHandler(ICommandHandler<SetSignatoriesCommand, SetSignatoriesRespose> setSignatoriesCommandHandler,
        ISecurityContextProvider securityContextProvider, IServiceClient serviceClient, StorageHelper storageHelper, ILogger<SetEsignetureDocumentCommandHandler> logger,
        IConfiguration configuration, AccessTokenProvider accessTokenProvider, ImpersonationContextProvider impersonationContextProvider,
        AccessTokenProvider tokenProvider)
    {
        this.setSignatoriesCommandHandler = setSignatoriesCommandHandler;
        this._securityContextProvider = securityContextProvider;
        storageHelperService = storageHelper;
        this._logger = logger;
        this.tokenProvider = tokenProvider;
        this._serviceClient = serviceClient;
        // Configuration values are captured once at construction, so this instance does not see
        // later configuration changes.
        this.workflowId = configuration["WorkflowId"];
        this.workflowServiceBaseUrl = configuration["WorkflowBaseUrl"];
        this.priveTecServiceBaseUrl = configuration["PriveTecBaseUrl"];
        this.workflowServiceVersion = configuration["WorkflowServiceBaseUrl_Version"];
        this.priveTecServiceVersion = configuration["PriveTecBaseUrl_Version"];
        this.eSignetureType = configuration["EsignetureType"];
    }
    public SetEsignetureDocumentResponse Handle(SetEsignetureDocumentCommand command)
    {
        throw new NotImplementedException();
    }

    public async Task<SetEsignetureDocumentResponse> HandleAsync(SetEsignetureDocumentCommand command)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {command.GetType().Name}");
        SetEsignetureDocumentResponse response = new SetEsignetureDocumentResponse();
        var securityContext = _securityContextProvider.GetSecurityContext();


        // The token is minted for the caller's identity with "tenantadmin" appended to the roles.
        // Every downstream call in this method sends this token.
        var userAccessToken = new TokenInfo
        {
            AccessToken = string.Empty,
            DisplayName = securityContext.DisplayName,
            Email = securityContext.Email,
            Language = securityContext.Language,
            OrganizationId = securityContext.OrganizationId,
            Origin = securityContext.RequestOrigin,
            Roles = securityContext.Roles.Concat(new[] { "tenantadmin" }),
            PhoneNumber = securityContext.PhoneNumber,
            SessionId = securityContext.SessionId,
            SiteId = securityContext.SiteId,
            SiteName = securityContext.SiteName,
            TenantId = securityContext.TenantId,
            UserId = securityContext.UserId,
            UserName = securityContext.UserName
        };

        string accessToken = await tokenProvider.CreateForUserAsync(userAccessToken);

        // One GUID serves as the workflow instance id, the document id and the id in the returned
        // Url, so all steps refer to the same record.
        var workflowInstance = Guid.NewGuid().ToString();

        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} ");

        var createWorkflowInstance = new CreateWorkflowInstance
        {
            WorkflowId = workflowId,
            WorkflowInstanceId = workflowInstance,
            Tags = new List<string>()
            {
                "Is-A-Esignature"
            }
        };

        var request = new HttpRequestMessage();
        request.Headers.Add("Authorization", "bearer " + accessToken);
        request.Method = HttpMethod.Post;
        request.RequestUri = new Uri(workflowServiceBaseUrl + "/" + workflowServiceVersion + "/WorkflowService/WorkflowCommand/CreateWorkflowInstance");
        request.Content = new StringContent(JsonConvert.SerializeObject(createWorkflowInstance), Encoding.UTF8, "application/json");
        var createWorkFlowInstance = await _serviceClient.SendToHttpAsync(request);

        // A failed step does not stop the flow; every later step still runs. Error keeps only the
        // code of the last failing step, so failures at steps 2 and 4 leave "4".
        if (!createWorkFlowInstance.IsSuccessStatusCode)
        {
            _logger.LogError($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} ");
            response.Success = false;
            response.Error = "1";
        }

        // Every uploaded file gets the same metadata, with the document title used as both Title
        // and OriginalName.
        var metaData = new Dictionary<string, object>
        {
            { "Title", new { Type = "String", Value = command.DocumentTitle } },
            { "OriginalName", new { Type = "String", Value = command.DocumentTitle } }
        };

        var filesToBeSigned = new List<FileToBeSigned>();
        foreach (var file in command.Files)
        {
            // Data must be base64. Invalid input throws FormatException and ends the handler after
            // the workflow instance has already been created.
            var documentContent = Convert.FromBase64String(file.Data);

            var docStream = new MemoryStream(documentContent);

            // ItemId is generated before the upload so that one id names both the stored file and
            // the entry sent to AddDocument.
            var newFile = new FileToBeSigned
            {
                ItemId = Guid.NewGuid().ToString(),
                Order = file.Order,
                Name = file.Name,
                FileSize = file.Data.Length,
            };

            var uploadFile = await storageHelperService.SaveIntoStorage(docStream, newFile.ItemId, file.Name,
                                           accessToken, metaData, string.Empty, "[\"Attachment-Of-Esignature\"]");

            if (!uploadFile)
            {
                _logger.LogError($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} ");
                response.Success = false;
                response.Error = "2";
            }
            filesToBeSigned.Add(newFile);
        }

        var addDocument = new AddDocument
        {
            DocumentId = workflowInstance,
            Title = command.DocumentTitle,
            WorkflowInstanceId = workflowInstance,
            SignatureClass = eSignetureType,
            FilesToBeSigned = filesToBeSigned
        };

        request = new HttpRequestMessage();
        request.Headers.Add("Authorization", "bearer " + accessToken);
        request.Method = HttpMethod.Post;
        request.RequestUri = new Uri(priveTecServiceBaseUrl + "/" + priveTecServiceVersion + "/PriveTec/Commands/AddDocument");
        request.Content = new StringContent(JsonConvert.SerializeObject(addDocument), Encoding.UTF8, "application/json");
        var addDocumentResult = await _serviceClient.SendToHttpAsync(request);

        var content = await addDocumentResult.Content.ReadAsStringAsync();

        if (!addDocumentResult.IsSuccessStatusCode)
        {
            _logger.LogError($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} ");
            response.Success = false;
            response.Error = "3";
        }

        // The first workflow run carries the document as an entity with status "Draft" and an
        // empty request payload.
        var documentJsonString = new Entities.Adhoc.JsonString
        {
            Title = command.DocumentTitle,
            Type = eSignetureType,
            WorkflowInstance = workflowInstance,
            Status = "Draft",
            FilesToBeSigned = filesToBeSigned,
            OwnerId = securityContext.UserId,
            OwnerName = securityContext.DisplayName
        };

        var requestPayload = new Entities.Adhoc.RequestPayload();

        var entitiesList = new List<Entities.Adhoc.Entity>
            {
                new Entities.Adhoc.Entity
                {
                    EntityName = "Esignature",
                    JsonString = JsonConvert.SerializeObject(documentJsonString),
                }
            };

        var runWorkflow = new Entities.Adhoc.RunWorkflowInstance
        {
            RequestPayload = string.Empty,
            WorkflowInstanceId = workflowInstance,
            Entities = entitiesList,
            Connections = new List<object>()
        };

        request = new HttpRequestMessage();
        request.Headers.Add("Authorization", "bearer " + accessToken);
        request.Method = HttpMethod.Post;
        request.RequestUri = new Uri(workflowServiceBaseUrl + "/" + workflowServiceVersion + "/WorkflowService/WorkflowCommand/RunWorkflowInstance");
        request.Content = new StringContent(JsonConvert.SerializeObject(runWorkflow), Encoding.UTF8, "application/json");

        var runWorkFlowInstance = await _serviceClient.SendToHttpAsync(request);

        if (!runWorkFlowInstance.IsSuccessStatusCode)
        {
            _logger.LogError($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} ");
            response.Success = false;
            response.Error = "4";
        }

        // One AddSignatory object is reused for every signatory. DocumentId stays the instance id,
        // and only PersonId and SignatoryId change on each pass.
        var addSignatory = new AddSignatory();

        addSignatory.DocumentId = workflowInstance;

        foreach (var signetory in command.SignatoryDetails)
        {
            var setSignatoryCommand = new SetSignatoriesCommand
            {
                Email = signetory.Email,
                FirstName = signetory.FirstName,
                LastName = signetory.LastName,
                Phone = signetory.Phone,
            };

            var setSignatoryResult = await setSignatoriesCommandHandler.HandleAsync(setSignatoryCommand);

            // A null result from the signatory handler skips that signatory without setting an
            // error code.
            if (setSignatoryResult != null)
            {
                addSignatory.PersonId = setSignatoryResult.PersonId;

                addSignatory.SignatoryId = Guid.NewGuid().ToString();

                request = new HttpRequestMessage();
                request.Headers.Add("Authorization", "bearer " + accessToken);
                request.Method = HttpMethod.Post;
                request.RequestUri = new Uri(priveTecServiceBaseUrl + "/" + priveTecServiceVersion + "/PriveTec/Commands/AddSignatory");
                request.Content = new StringContent(JsonConvert.SerializeObject(addSignatory), Encoding.UTF8, "application/json");
                var addSetSignatoryResult = await _serviceClient.SendToHttpAsync(request);

                if (!addSetSignatoryResult.IsSuccessStatusCode)
                {
                    response.Success = false;
                    response.Error = "5";
                }
            }
        }

        // The second run sends only the signature type, in both the payload and the entity. It
        // runs after all signatories have been added.
        var startSignatureFlow = new Entities.Adhoc.RequestPayload
        {
            Type = eSignetureType
        };

        var signFlowJsonString = new Entities.Adhoc.JsonString
        {
            Type = eSignetureType
        };

        var signFlowEntitiesList = new List<Entities.Adhoc.Entity>
            {
                new Entities.Adhoc.Entity
                {
                    EntityName = "Esignature",
                    JsonString = JsonConvert.SerializeObject(signFlowJsonString),
                }
            };

        var signFlowRunWorkflow = new Entities.Adhoc.RunWorkflowInstance
        {
            RequestPayload = JsonConvert.SerializeObject(startSignatureFlow),
            WorkflowInstanceId = workflowInstance,
            Entities = signFlowEntitiesList,
            Connections = new List<object>()
        };

        request = new HttpRequestMessage();
        request.Headers.Add("Authorization", "bearer " + accessToken);
        request.Method = HttpMethod.Post;
        request.RequestUri = new Uri(workflowServiceBaseUrl + "/" + workflowServiceVersion + "/WorkflowService/WorkflowCommand/RunWorkflowInstance");
        request.Content = new StringContent(JsonConvert.SerializeObject(signFlowRunWorkflow), Encoding.UTF8, "application/json");

        var setSigningFlow = await _serviceClient.SendToHttpAsync(request);

        if (!setSigningFlow.IsSuccessStatusCode)
        {
            response.Success = false;
            response.Error = "6";
        }
        // Success is recomputed here from Error alone, so the earlier Success = false assignments
        // have effect only through Error.
        response.Success = string.IsNullOrEmpty(response.Error);
        // The Url is returned even when a step failed. For example, workflowId "wf1" and instance
        // "abc" give "/e-signature/wf1/abc?documentId=abc&activityId=ESignaturePreview".
        response.Url = $"/e-signature/{workflowId}/{workflowInstance}?documentId={workflowInstance}&activityId=ESignaturePreview";
        return response;
    }

}
