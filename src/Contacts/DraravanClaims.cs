/*
 * Holds user claims under snake_case property names; every string starts empty and access starts
 * as an empty list, so a new instance has no null members.
 */
using System.Text.Json.Serialization;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public class DraravanClaims
{
    public string display_name { get; set; } = string.Empty;
    public string email { get; set; } = string.Empty;
    public string external_provider_user_id { get; set; } = string.Empty;
    public string role { get; set; } = string.Empty;
    public List<string> access { get; set; } = new List<string>();
    public string phone_number { get; set; } = string.Empty;
    public string profile_image_url { get; set; } = string.Empty;

    public string organization_id { get; set; } = string.Empty;
}
