/*
 * Shapes for account deletion. DeleteAccountCommand names the user; the offloaded variant adds the
 * request id, who requested it and the deletion time, and the DTO adds a waiting time.
 * DeleteAccountResponse is built by Fail, which puts one failure into the inherited Errors, or by
 * Success, which carries the request id and deletion time.
 */
using FluentValidation.Results;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class DeleteAccountCommand
    {
        public string UserId { get; set; }
    }

    public class DeleteAccountOffloadedCommand : DeleteAccountCommand
    {
        public string DeletionRequestId { get; set; }

        public string RequestedBy { get; set; }
        public DateTime DeletionTime { get; set; }
    }

    public class DeleteAccountDto : DeleteAccountCommand
    {
        /// <summary>
        /// Unit is minutes, so a one-day wait is 1440.
        /// </summary>
        public long DeletionWaitingTimeInMins { get; set; }
    }


    public class DeleteAccountResponse : CommandResponse
    {
        public DateTime DeletionTime { get; set; }
        public string DeletionRequestId { get; set; }

        public static DeleteAccountResponse Fail(string prop, string err)
        {
            return new DeleteAccountResponse
            {
                Errors = new ValidationResult(new List<ValidationFailure>
                {
                    new ValidationFailure(prop, err)
                })
            };
        }

        /// <summary>
        /// Success leaves Errors as set by CommandResponse; Fail leaves DeletionTime at
        /// DateTime.MinValue.
        /// </summary>
        public static DeleteAccountResponse Success(string requestId, DateTime deletionTime)
        {
            return new DeleteAccountResponse
            {
                DeletionRequestId = requestId,
                DeletionTime = deletionTime
            };
        }
    }
}
