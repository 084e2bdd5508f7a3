namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// Queued to the transactional campaign listener, which mails the double opt-in to the lead
/// LeadId stored in the collection EntityName.
/// </summary>
public class SendDoubleOptInEmailCommand
{
    public string LeadId { get; set; }
    public string EntityName { get; set; }
}
