namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// Result of a translation-service config change; Errors holds the messages when ExecutionStatus
/// is false.
/// </summary>
public class CreateUILMConfigResponse
{
    public bool ExecutionStatus { get; set; }
    public List<string> Errors { get; set; }
}
