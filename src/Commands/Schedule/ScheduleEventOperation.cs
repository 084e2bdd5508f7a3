/*
 * The operation a scheduled event requests, stored as a short: Save is 0 and Delete is 1.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;

public enum ScheduleEventOperation : short
{
    Save = 0,
    Delete = 1
}
