namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Adhoc;

/// <summary>
/// Token endpoint answer; the names follow the endpoint's JSON fields.
/// </summary>
public class TokenResponse
{
    public string access_token { get; set; }
    public string refresh_token { get; set; }
}
