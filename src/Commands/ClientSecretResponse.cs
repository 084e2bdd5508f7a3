namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// Result of creating or deleting a client secret.
/// </summary>
public class ClientSecretResponse
{
    public ClientSecretResponse()
    {
    }

    public ClientSecretResponse(bool success, string message)
    {
        Success = success;
        Message = message;
    }

    public bool Success { get; set; }
    public string Message { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
}

/// <summary>
/// A stored client credential as listed to its organization; ClientSecret is masked once
/// IsMasked is set.
/// </summary>
public class ClientCredentialDto
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public bool Active { get; set; }
    public bool IsMasked { get; set; }
    public string CreatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
}
