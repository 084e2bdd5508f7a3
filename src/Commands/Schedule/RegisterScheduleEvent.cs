using Dalsalix.Arc.Entities.ArcScheduler;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;

/// <summary>
/// Sent to the scheduler's queue to save or delete a schedule; CorrelationId is new per request.
/// </summary>
public class RegisterScheduleEvent
{
    public string CorrelationId { get; set; }
    public ScheduleEventOperation ScheduleEventOperation { get; set; }
    public Dalsalix.Arc.Entities.ArcScheduler.Schedule Schedule { get; set; }
}
