/*
 * Request to cancel a user's account deletion, and its response built through two factories. Fail
 * wraps one property name and message in a FluentValidation ValidationResult stored in the
 * inherited Errors; Success sets only DeletionRequestId.
 */
using FluentValidation.Results;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class CancelAccountDeletionCommand
    {
        public string UserId { get; set; }
    }

    public class CancelAccountDeletionResponse : CommandResponse
    {
        public string DeletionRequestId { get; set; }

        /// <summary>
        /// Example: Fail("UserId", "missing") yields Errors with exactly one failure, so IsValid is
        /// false, and DeletionRequestId stays null.
        /// </summary>
        public static CancelAccountDeletionResponse Fail(string prop, string err)
        {
            return new CancelAccountDeletionResponse
            {
                Errors = new ValidationResult(new List<ValidationFailure>
                {
                    new ValidationFailure(prop, err)
                })
            };
        }

        public static CancelAccountDeletionResponse Success(string requestId)
        {
            return new CancelAccountDeletionResponse
            {
                DeletionRequestId = requestId,
            };
        }
    }
}
