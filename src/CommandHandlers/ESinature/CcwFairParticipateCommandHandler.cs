/*
 * Handles a fair-participation request by checking the language, getting a client-credentials
 * token from the identity service, cloning a language-specific contract template through the
 * storage service, and queuing a prepared signing command. HandleAsync runs these steps in order.
 * The token from GetClientToken authorizes the clone request and is also turned into the security
 * context sent with the queue message. The token and clone steps record failures on one shared
 * CommandResponse, which HandleAsync checks after each step so it can return early. The step
 * methods are public virtual and can be overridden one at a time.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.ESignature;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.ESinature;

/// <summary>
/// Created on: 06-02-2025.
/// </summary>
public class CcwFairParticipateCommandHandler : ICommandHandler<CcwFairParticipateCommand, CommandResponse>
{
    private readonly ILogger<CcwFairParticipateCommandHandler> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IServiceClient _serviceClient;

    /// <summary>
    /// A single token handler per instance, used only by FromAccessToken to parse the access token.
    /// </summary>
    private readonly JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
    
    public CcwFairParticipateCommandHandler(
        ILogger<CcwFairParticipateCommandHandler> logger,
        IConfiguration configuration,
        IHttpClientFactory httpClientfactory,
        IServiceClient serviceClient)
    {
        _logger = logger;
        _configuration = configuration;
        _httpClientFactory = httpClientfactory;
        _serviceClient = serviceClient;
    }
    
    public CommandResponse Handle(CcwFairParticipateCommand command)
    {
        // Synchronous entry point that waits on HandleAsync and returns its response.
        return HandleAsync(command).Result;
    }

    public async Task<CommandResponse> HandleAsync(CcwFairParticipateCommand command)
    {
        var commandResponse = new CommandResponse();

        // Equals here is an exact, case-sensitive match, so "en-us" or "de" are rejected. The
        // language later selects the template config key and the stamp and text-field layout.
        if (string.IsNullOrEmpty(command.Language) ||
            (!command.Language.Equals("en-US") && !command.Language.Equals("de-DE")))
        {
            commandResponse.SetError("Language", "Language should be `en-US` or `de-DE`");

            return commandResponse;
        }

        _logger.LogInformation("++Getting client token for Email = {Email}", command.Email);
        // A failed token request records an error on commandResponse, and the flow stops there
        // with that response.
        var token = await GetClientToken(commandResponse);

        if (!commandResponse.Errors.IsValid)
        {
            return commandResponse;
        }
        
        _logger.LogInformation("++Cloning template pdf");
        // CloneTemplateFile hands back the same CommandResponse instance it received, so checking
        // cloneCommandResponse also covers any error set earlier.
        var (clonedResponse, cloneCommandResponse) = await CloneTemplateFile(commandResponse, token, command.Language ?? "en-US");

        if (!cloneCommandResponse.Errors.IsValid)
        {
            return cloneCommandResponse;
        }

        _logger.LogInformation("++Preparing command for signing");
        var preparedCommand = PrepareCommand(command, clonedResponse);

        // The token's claims and the raw token travel with the queued message as its security
        // context.
        var context = FromAccessToken(token);

        _logger.LogInformation("++Sending to Signature for execution");
        // The value returned by the send is not inspected. The method then returns the response
        // that passed the earlier checks.
        SendToSignatureForProcessing(context, preparedCommand);
        _logger.LogInformation("++Sent to signature service for professing");

        return commandResponse;
    }

    public virtual SecurityContext FromAccessToken(string accessToken)
    {
        var jwtToken = jwtSecurityTokenHandler.ReadToken(accessToken) as JwtSecurityToken;
        
        // Only the first email claim is used, while every role claim is collected.
        var email = jwtToken?.Claims.FirstOrDefault((claim) => claim.Type.Equals("email"))?.Value;
        var roles = jwtToken?.Claims
            .Where((claim) => claim.Type.Equals("role"))
            .Select((claim) => claim.Value).ToArray();
        
        // Email and role claims are left out here and re-added below under the fixed types "email"
        // and "role". Example: a token with sub, email and two role claims yields sub, RequestUri,
        // OauthBearerToken, email, role, role.
        var claims = jwtToken?.Claims.Where((claim) =>
            !claim.Type.Equals("email") && !claim.Type.Equals("role"));
        
        var claimsIdentity = new ClaimsIdentity(claims);
        claimsIdentity.AddClaim(new Claim("RequestUri", "about:blank"));
        claimsIdentity.AddClaim(new Claim("OauthBearerToken", accessToken));
        claimsIdentity.AddClaim(new Claim("email", email));
        claimsIdentity.AddClaims(roles.Select((role) => new Claim("role", role)));

        return new SecurityContext(claimsIdentity);
    }

    public virtual void SendToSignatureForProcessing(SecurityContext context, PrepareAndSendContractCommand payload)
    {
        var queueName = "EcapEsignatureServiceQueue";
        var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
        
        // Only the exact values "prod" and "prod-az" switch to the suffixed queue. Any other
        // value, or an unset variable, keeps the default name.
        if (environment == "prod" || environment == "prod-az")
        {
            queueName = "EcapEsignatureServiceQueue.sts.v1";
        }
       
        _logger.LogInformation("++Sending message to queue: {QueueName}", queueName);
        _serviceClient.SendToQueue<bool>(queueName, payload, context);
    }
    
    public virtual PrepareAndSendContractCommand PrepareCommand(CcwFairParticipateCommand command, CloneResponse clonedResponse)
    {
        var (firstName, lastName) = ExtractName(command);
        var isGerman = command.Language == "de-DE";
        
        return new PrepareAndSendContractCommand
        {
            PrepareCommand = new Preparecommand
            {
                TrackingId = Guid.NewGuid().ToString(),
                ReceiveRolloutEmail = false,
                SignatureClass = Signatureclass.ADVANCED,
                Title = _configuration["CCWEventConfigs:CampaignTitle"],
                FileIds = new[] { clonedResponse.NewFileId },
                Language = command.Language,
                AddSignatoryCommands = new[]
                {
                    new Addsignatorycommand
                    {
                        // The initiator comes entirely from configuration and needs no
                        // acknowledgement. The second signatory is the participant, with the split
                        // name and the phone number.
                        Email = _configuration["CCWEventConfigs:CcwInitiatorEmail"],
                        FirstName = _configuration["CCWEventConfigs:CcwInitiatorFirstName"],
                        LastName = _configuration["CCWEventConfigs:CcwInitiatorLastName"],
                        ContractRole = Contractrole.Initiator,
                        RequireAcknowledgement = false
                    },
                    new Addsignatorycommand
                    {
                        Email = command.Email,
                        FirstName = firstName,
                        LastName = lastName,
                        ContractRole = Contractrole.Signer,
                        Phone = command.Phone,
                    },
                }
            },
            SendCommand = new Sendcommand
            {
                StampCoordinates = new[]
                {
                    new Stampcoordinate
                    {
                        // The stamp goes on page 0 and is assigned to the participant's email.
                        // German and English use different sizes and positions, matching the
                        // template cloned for that language.
                        FileId = clonedResponse.NewFileId,
                        Width = isGerman ? (float)118 : 150,
                        Height = isGerman ? (float)63 : 100,
                        PageNumber = 0,
                        X = isGerman ? (float)51.45 : (float)53.45,
                        Y = isGerman ? (float)723.33 : (float)723.78,
                        SignatoryEmail = command.Email
                    }
                },
                TextFieldCoordinates = new[]
                {
                    new Textfieldcoordinate
                    {
                        // The text field is prefilled with the full, unsplit Name, for example
                        // "Anna Maria Schmidt".
                        FileId = clonedResponse.NewFileId,
                        Width = isGerman ? (float)182.54 : (float)165.27,
                        Height = isGerman ? (float)25.541 : (float)30.799,
                        PageNumber = 0,
                        X = isGerman ? (float)37.894 : (float)39.396,
                        Y = isGerman ? (float)604.22 : (float)636.85,
                        SignatoryEmail = command.Email, //send email of the recipient
                        Value = command.Name
                    }
                }
            }

        };
    }
    
    public virtual (string firstName, string lastName) ExtractName(CcwFairParticipateCommand command)
    {
        _logger.LogInformation("++Formatting user name..");
        // The name is split on single spaces. "Anna" gives ("Anna", ""), "Anna Schmidt" gives
        // ("Anna", "Schmidt"), and "Anna Maria Schmidt" gives ("Anna", "Maria Schmidt"), with
        // everything after the first word rejoined.
        var names = command.Name.Split(" ");
        if (names.Length == 1)
        {
            return (names[0], "");
        }
        
        if (names.Length > 2)
        {
            return (names[0], string.Join(" ", names.Skip(1).Select((x) => x)));
        }

        return (names[0], names[1]);
    }
    
    /// <summary>
    /// The template id is read from a key built from the language, such as
    /// "CCWEventConfigs:CcwTemplateContract-de-DE". It is posted to the storage service's
    /// CloneFiles endpoint with the bearer token, and the first element of the returned list is
    /// taken as the clone.
    /// </summary>
    public virtual async Task<(CloneResponse clonedResponse, CommandResponse commandResponse)> CloneTemplateFile
        (CommandResponse commandResponse, string accessToken, string lang
        )
    {
        using var httpClient = _httpClientFactory.CreateClient();

        var originalId = _configuration["CCWEventConfigs:CcwTemplateContract-"+lang];
        var storageUrl = _configuration["Microservice_Base_Url"] + "/" + _configuration["StorageServiceBaseUrl_Version"] + "/StorageService/StorageCommand/CloneFiles";
        var data = new { FileIds = new[] {originalId} };
        
        using var httpRequestMessageClone = new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(storageUrl),
            Content = JsonContent.Create(data)
        };
        
        httpRequestMessageClone.Headers.Add("Authorization", "Bearer " + accessToken);
        
        var cloneResponse = await httpClient.SendAsync(httpRequestMessageClone, CancellationToken.None);
        // A non-success status throws here instead of being recorded on commandResponse. Only an
        // empty result list leads to the CloneFailure error below.
        cloneResponse.EnsureSuccessStatusCode();
        var cloneResponseContent = await cloneResponse.Content.ReadAsStringAsync();
        var newId = JsonConvert.DeserializeObject<List<CloneResponse>>(cloneResponseContent).FirstOrDefault();
        
        // When the list is empty, FirstOrDefault yields null. The tuple then carries a null clone
        // and the error, and HandleAsync stops before using the clone.
        if (newId == null)
        {
            commandResponse.SetError("CloneFailure", "failed to clone the contract template file");
        }
        
        return (newId, commandResponse);
    }
    
    /// <summary>
    /// Posts a form-encoded client-credentials request to the identity token endpoint, using ids
    /// from configuration, and returns the access_token field of the JSON reply. On a non-success
    /// status it logs the reply body and sets TokenError, and HandleAsync then returns without
    /// using the token.
    /// </summary>
    public virtual async Task<string> GetClientToken(CommandResponse commandResponse)
    {
        // 1. create new http client
        using var httpClient = _httpClientFactory.CreateClient();

        // 2. client-credentials request
        var clientRequest = new Dictionary<string, string>
        {
            {"grant_type","client_credentials"},
            {"client_id", _configuration["CCWEventConfigs:ClientId"]},
            {"client_secret", _configuration["CCWEventConfigs:ClientSecret"]},
            {"organization_id", _configuration["CCWEventConfigs:OrganizationId"]}
        };

        using var httpRequestMessage = new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(_configuration["Microservice_Base_Url"] + "/" + _configuration["Identity_Version"] + "/identity/token"),
            Content = new FormUrlEncodedContent(clientRequest!)
        };
        
        // Origin is set on the content headers and takes its value from the "Referer" config key.
        httpRequestMessage.Content.Headers.Add("Origin", _configuration["Referer"]);
        
        var tokenResponse = await httpClient.SendAsync(httpRequestMessage);
      
                
        var tokenContent = await tokenResponse.Content.ReadAsStringAsync();

        if (!tokenResponse.IsSuccessStatusCode)
        {
            _logger.LogError("Failed to get token {TokenContent}", tokenContent);
            commandResponse.SetError("TokenError", "Failed to acquire token for the request");
        }

        var identityResponse = JsonConvert.DeserializeObject<IdentityResponse>(tokenContent);
               

        return identityResponse.access_token;
    }
}
