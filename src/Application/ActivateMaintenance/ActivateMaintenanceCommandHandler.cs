/*
 * Turns maintenance mode on or off by writing or removing one marker key in the key store, but
 * only after the request's API key matches the configured MaintenanceApiKey. When activating, the
 * note becomes the marker's value, and the status check reads that value back as the reason the
 * site is down. Deactivating removes the key, so the status check sees no value. Handle blocks on
 * HandleAsync.
 */
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Dalsalix.Blocks.Business.Signature.Services.Application.Maintenance;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Application.ActivateMaintenance;

public class ActivateMaintenanceCommandHandler : ICommandHandler<ActivateMaintenanceCommand, CommandResponse>
{
    private readonly IKeyStore _keyStore;
    private readonly IConfiguration _configuration;

    public ActivateMaintenanceCommandHandler(IKeyStore keyStore, IConfiguration configuration)
    {
        _keyStore = keyStore;
        _configuration = configuration;
    }
    public CommandResponse Handle(ActivateMaintenanceCommand command)
    {
        return HandleAsync(command).Result;
    }

    public async Task<CommandResponse> HandleAsync(ActivateMaintenanceCommand command)
    {
        var validationResult = Validate(command);
        if (!validationResult.IsValid)
        {
            return new CommandResponse(validationResult);
        }

        if (command.Activate)
        {
            // The note must be non-empty here, because validation rejects an empty note when
            // Activate is true.
            await _keyStore.AddKeyAsync(ApplicationConstants.MAINTENANCE_KEY, command.Note);
        }
        else
        {
            await _keyStore.RemoveKeyAsync(ApplicationConstants.MAINTENANCE_KEY);
        }

        return new CommandResponse();
    }

    private ValidationResult Validate(ActivateMaintenanceCommand command)
    {
        var response = new CommandResponse();
        // The API key is checked first, and the note rule runs only when the key matches, so at
        // most one error is reported.
        if (!_configuration["MaintenanceApiKey"].Equals(command.ApiKey))
        {
            response.SetError("InvalidApiKey", "The API key is invalid");
        }
        else if (string.IsNullOrEmpty(command.Note) && command.Activate)
        {
            response.SetError("InvalidNote", "Note is required to start the maintenance");
        }

        return response.Errors;
    }
}
