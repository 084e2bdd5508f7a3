/*
 * Input for the maintenance status query, with one string property.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Application.CheckMaintenanceStatus;

public class CheckMaintenanceStatusQuery
{
    public string Rand { get; set; }
}
