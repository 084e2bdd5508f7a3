namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;

/// <summary>
/// A scheduled job coming back from the scheduler; Payload is JSON with ProcessName and
/// ProcessPayload.
/// </summary>
public class ScheduledEventCommand
{
    public string Payload { get; set; }
}
