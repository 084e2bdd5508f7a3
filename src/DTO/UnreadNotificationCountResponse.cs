/*
 * Unread notification total paired with FluentValidation results that explain a failed count.
 */
using FluentValidation.Results;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class UnreadNotificationCountResponse
    {
        public long TotalCount { get; set; }
        public ValidationResult Errors { get; set; }
    }
}
