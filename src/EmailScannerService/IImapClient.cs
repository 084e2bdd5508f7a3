/*
 * Contract for an IMAP mailbox session. Connect takes the host, port and credentials and reports
 * success. The other members take no server details, so they act on the connection Connect opened.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalsalixBlocks.Genesis.Framework.Definitions.ModelProperty;

namespace Dalsalix.Blocks.Business.Signature.Services.EmailScannerService;

public interface IImapClient
{
    Task DisconnectAsync();
    IEnumerable<EmailMessegeDetails> GetUnreadMessages();
    Task MarkAsDeletedAsync(EmailMessegeDetails header);
    bool Connect(string mailHost, int imapPort, string emailAccount, string accountPassword);
}
