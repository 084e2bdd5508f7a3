/*
 * Starts verification for an Email, with Language defaulting to "en-US"; the response reports a
 * RequestId and an expiry in seconds.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class VerifyUserAccountCommand
    {
        public string Email { get; set; }
        public string Language { get; set; } = "en-US";
    }

    public class VerifyUserAccountResponse : CommandResponse
    {
        /// <summary>
        /// Status defaults to true, so a response is marked failed only when Fail is used or Status
        /// is set explicitly.
        /// </summary>
        public bool Status { get; set; } = true;

        public string RequestId { get; set; }
        public long ExpiryInSeconds { get; set; }
        /// <summary>
        /// Fail is a property that builds a new instance on each read, so changes made to one
        /// result never reach another.
        /// </summary>
        public static VerifyUserAccountResponse Fail
        {
            get
            {
                return new VerifyUserAccountResponse
                {
                    Status = false
                };
            }
        }
    }
}
