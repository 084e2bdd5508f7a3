/*
 * The property names are snake_case, so a serializer with default naming maps fields such as
 * access_token without attributes. expires_in is the only integer.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class IdentityResponse
{
    public string scope { get; set; }
    public string token_type { get; set; }
    public string access_token { get; set; }
    public int expires_in { get; set; }
    public string refresh_token { get; set; }
    public string ip_address { get; set; }
    public string may_access { get; set; }
}
