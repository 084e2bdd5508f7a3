/*
 * Looks up an existing lead by its contact details and returns its id, or an empty string when no
 * lookup ran. Emails are trimmed and lower-cased before the lookup, while phones are only trimmed.
 * CheckDuplicate uses email alone, and the two Torvera checks try email first and fall back to
 * phone.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Arc.Entities.ArcLead.Identifiers;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class CheckDuplicateLeadService
    {
        private readonly IRequestRepository _requestRepository;
        private readonly ILogger<CheckDuplicateLeadService> _logger;

        public CheckDuplicateLeadService(IRequestRepository requestRepository, ILogger<CheckDuplicateLeadService> logger)
        {
            _requestRepository = requestRepository;
            _logger = logger;
        }

        public async Task<string> CheckDuplicate(CheckDuplicateLeadCommand command)
        {
            var duplicateLeadId = string.Empty;
            if (!string.IsNullOrEmpty(command.Email))
            {
                // The portal flag is true only when JoinedFrom is in JoinedFromPortalIdentifiers,
                // and it is passed to the repository together with the normalised email.
                var isJoinedFromPortal = JoinedFromPortalIdentifiers.Contains(command.JoinedFrom);
                // Normalisation means " AbC " is looked up as "abc".
                duplicateLeadId = await _requestRepository.CheckIfTheLeadExistsWithEmail(command.Email.Trim().ToLower(), isJoinedFromPortal);
            }

            return duplicateLeadId;
        }

        public async Task<string> CheckTorveraDuplicate(CheckDuplicateLeadCommand command)
        {
            var duplicateLeadId = string.Empty;
            if (!string.IsNullOrEmpty(command.Email))
            {
                duplicateLeadId = await _requestRepository.CheckIfTorveraLeadExistsWithEmail(command.Email.Trim().ToLower());
            }

            // Phone is tried only when the email lookup was skipped or returned null or empty, so
            // a lead found by email is returned without any phone check.
            if (string.IsNullOrEmpty(duplicateLeadId) && !string.IsNullOrEmpty(command.Phone))
            {
                duplicateLeadId = await _requestRepository.CheckIfTorveraLeadExistsWithPhone(command.Phone.Trim());
            }

            return duplicateLeadId;
        }

        public async Task<string> CheckUnsubscribedDeletedTorveraDuplicate(CheckDuplicateLeadCommand command)
        {
            var duplicateLeadId = string.Empty;
            if (!string.IsNullOrEmpty(command.Email))
            {
                // Follows the same email-then-phone order as CheckTorveraDuplicate, but against
                // the unsubscribed-deleted lookups.
                duplicateLeadId = await _requestRepository.CheckIfUnsubscribedDeletedTorveraLeadExistsWithEmail(command.Email.Trim().ToLower());
            }

            if (string.IsNullOrEmpty(duplicateLeadId) && !string.IsNullOrEmpty(command.Phone))
            {
                duplicateLeadId = await _requestRepository.CheckIfUnsubscribedDeletedTorveraLeadExistsWithPhone(command.Phone.Trim());
            }

            return duplicateLeadId;
        }
    }
}
