/*
 * Lists the purposes a meeting consent email can serve, and the contract for sending one from a
 * consent email command.
 */
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services.MeetingConsent;

public enum EmailPurposeType
{
    EventICS,
    NotifyRemovedGuestFromActivity
}

public interface ISendEmailByPurpose
{
    Task<CommandResponse> SendMailByPurpose(MeetingConsentEmailCommand command);
}
