/*
 * Holds the inputs for sending one email: recipient, language, template name, template data,
 * attachments, and copy or reply-to addresses.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;

public class EmailPayload
{
    public string To { get; set; }
    public string Language { get; set; }
    public string TemplateName { get; set; }
    /// <summary>
    /// DataContext and Subject start null, so callers must set them; the list and array properties
    /// start empty.
    /// </summary>
    public Dictionary<string, string> DataContext { get; set; }
    public List<string> Attachments { get; set; } = new();
    public string[] Bcc { get; set; } = new string[] { };
    public string[] Cc { get; set; } = new string[] { };
    public Dictionary<string, string> Subject { get; set; }
    public string[] ReplyTo { get; set; } = new string[] { };
}
