/*
 * Handles a request to resend a user's account activation email by forwarding it to the user
 * access management service with an elevated token. HandleAsync validates the command. Unless
 * ForceSend is set, it then checks the key store for a marker keyed by the user ID and refuses the
 * resend while that marker exists. It then builds an admin-level token from the caller's security
 * context and posts the resend command. On a successful reply it stores the marker with an expiry,
 * so later unforced requests are rejected until the marker lapses.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;
using DalsalixBlocks.Uam.Driver;
using System.Text;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;
public class ActivationEmailCommandHandler : ICommandHandler<ActivationEmailCommand, CommandResponse>
{
    private readonly IRequestRepository _requestRepository;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IUamServiceClient _uamServiceClient;
    private readonly IConfiguration _configuration;
    private readonly IServiceClient _serviceClient;

    private ILogger<ActivationEmailCommandHandler> _logger;
    private readonly ActivationEmailValidator _activationEmailValidator;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly ImpersonationContextProvider _impersonationContextProvider;
    private readonly IKeyStore _keyStore;


    public ActivationEmailCommandHandler(IRequestRepository requestRepository, ISecurityContextProvider securityContextProvider, ActivationEmailValidator activationEmailValidator, IUamServiceClient uamServiceClient, IServiceClient serviceClient, ILogger<ActivationEmailCommandHandler> logger, IConfiguration configuration, AccessTokenProvider accessTokenProvider, ImpersonationContextProvider impersonationContextProvider, IKeyStore keyStore)
    {
        _requestRepository = requestRepository;
        _securityContextProvider = securityContextProvider;
        _activationEmailValidator = activationEmailValidator;
        _uamServiceClient = uamServiceClient;
        _accessTokenProvider = accessTokenProvider;
        _impersonationContextProvider = impersonationContextProvider;
        _configuration = configuration;
        _logger = logger;
        _serviceClient = serviceClient;
        _keyStore = keyStore;

    }

    /// <summary>
    /// The synchronous path is not supported; callers must use HandleAsync.
    /// </summary>
    public CommandResponse Handle(ActivationEmailCommand command)
    {
        throw new NotSupportedException();
    }
    public async Task<CommandResponse> HandleAsync(ActivationEmailCommand command)
    {


        _logger.LogInformation($"I Have Entered");

        // A null command yields a response with one error under the "Default" key rather than an
        // exception.
        if (command == null)
        {
            return new CommandResponse(new()
            {
                Errors =
                {
                    new("Default", "Command should not be null")
                }
            });
        }
        var validationResult = _activationEmailValidator.Validate(command);
        if (!validationResult.IsValid)
        {
            return new CommandResponse(validationResult);
        }
        // ForceSend skips the duplicate check, so a forced resend always reaches the service and,
        // on success, rewrites the marker.
        if (!command.ForceSend)
        {
            var userIdFromKeyStore = await _keyStore.GetValueAsync(command.UserId);
            if (!String.IsNullOrWhiteSpace(userIdFromKeyStore))
            {
                // The marker holds the user ID as both key and value, so a match means an earlier
                // successful resend is still within its expiry window.
                if (userIdFromKeyStore == command.UserId)
                {
                    return new CommandResponse(new()
                    {
                        Errors =
                     {
                         new("Default", "Resend Activation Email already sent")
                    }
                    });
                }
            }
        }


        var adminToken = await GetTheAccessTokenOfAdmin();

        var httpRequestMessage = new HttpRequestMessage
        {
            Headers =
            {
                {"Authorization", "bearer " + adminToken}
            },
            Method = HttpMethod.Post,
        };

        // UamUrl is concatenated directly with the path, so the configured value must end with a
        // slash.
        var uamUrl = _configuration["UamUrl"] + "UserAccessManagement/SecurityCommand/ResendActivationEmail";
        var data = new ResendActivationEmailCommand()
        {
            UserId = command.UserId
        };

        _logger.LogInformation($"1st");
        httpRequestMessage.RequestUri = new Uri(uamUrl);
        httpRequestMessage.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        var serviceResponse = await _serviceClient.SendToHttpAsync(httpRequestMessage);
        _logger.LogInformation($"2nd");
        var result = await serviceResponse.Content.ReadAsStringAsync();
        // The reply body is deserialized as a CommandResponse; if it deserializes to null, null is
        // returned and no marker is written.
        CommandResponse respJson = JsonConvert.DeserializeObject<CommandResponse>(result);
        if(respJson != null && respJson.Errors.IsValid)
        {
            // The marker is written only when the service reported no errors, so a failed resend
            // can be retried at once without ForceSend.
            var ttl = 86400;

            var redisResult = await _keyStore.AddKeyWithExprityAsync(command.UserId, command.UserId, ttl);
            _logger.LogInformation($"Redis result: {redisResult}");
        }
 
        return respJson;


    }

    /// <summary>
    /// Builds a token for the caller's own tenant and user, with admin and globaladmin added to the
    /// caller's roles. Distinct drops repeats, so roles [user, admin] become [user, admin,
    /// globaladmin].
    /// </summary>
    private async Task<string> GetTheAccessTokenOfAdmin()
    {
        var roles = _securityContextProvider.GetSecurityContext().Roles.ToList();

        roles.Add("admin");

        roles.Add("globaladmin");

        return await _accessTokenProvider.CreateForUserAsync(TokenInfo.CreateForUser(
            _securityContextProvider.GetSecurityContext().TenantId,
            _securityContextProvider.GetSecurityContext().UserId,
            roles.Distinct().ToList()));
    }

}
