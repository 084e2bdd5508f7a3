namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;

/// <summary>
/// PersonId arrives reversed; the handler turns it back before the repository call.
/// </summary>
public class UnSetSignatoriesCommand
{
    public string PersonId { get; set; }
    public string PersonEmail { get; set; }
}

public class UnSetSignatoriesRespose
{
    public bool Success { get; set; }
}
