/*
 * IMAP account settings for one mailbox: host, numeric port, account name, password and the mail
 * domain.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.EmailScannerService
{
    public class MailDeliveryAgentConfiguration
    {
        public string EmailDomain { get; set; }

        public int ImapPort { get; set; }

        public string ImapHost { get; set; }

        public string ImapAccount { get; set; }

        public string ImapAccountPassword { get; set; }
    }
}
