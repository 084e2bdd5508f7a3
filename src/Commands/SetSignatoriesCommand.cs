namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// A signatory to register as lead and person; Language is optional.
/// </summary>
public class SetSignatoriesCommand
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string Language { get; set; }
}
