/*
 * Input for an incident check, where Mins is the look-back window in minutes and defaults to 1440,
 * which is one day.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Application.IncidentCheck;

public class IncidentCheckQuery
{
    public string TenantId { get; set; }
    public int Mins { get; set; } = 1440;
}
