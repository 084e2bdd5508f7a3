/*
 * A request to start or stop maintenance, where Note is required only when Activate is true and
 * ApiKey must match configuration.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Application.Maintenance;

public class ActivateMaintenanceCommand
{
    public bool Activate { get; set; }
    public string Note { get; set; }
    public string ApiKey { get; set; }
}
