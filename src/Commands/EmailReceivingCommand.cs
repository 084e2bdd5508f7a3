namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// An email received by the service mailbox, to be saved as a conversation on the leads it names.
/// </summary>
public class EmailReceivingCommand
{
    public string From { get; set; }
    public List<string> To { get; set; } = new List<string>();
    public List<string> Cc { get; set; } = new List<string>();
    public List<string> Bcc { get; set; } = new List<string>();
    public string Subject { get; set; }
    public string BodyHtml { get; set; }
    public string BodyText { get; set; }
}
