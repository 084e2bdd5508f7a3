/*
 * Shapes for a marketplace subscription event, its result, and a request to create an organization
 * from a subscription. The event fields keep their camelCase names as declared. Its timestamps are
 * non-nullable DateTime, so any not supplied read as DateTime.MinValue rather than null, and seats
 * reads as 0 when absent. The response reports a Success flag together with a FluentValidation
 * ValidationResult.
 */
using FluentValidation.Results;
using System.Text.Json.Serialization;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Token
{
    public class OnboardingSubscriptionCommand
    {
        public string activityId { get; set; }
        public string subscriptionId { get; set; }
        public string customerId { get; set; }
        public string customerName { get; set; }
        public string initiatedById { get; set; }
        public string initiatedByName { get; set; }
        public string initiatedByEmail { get; set; }
        public string publisherId { get; set; }
        public string publisherName { get; set; }
        public string productId { get; set; }
        public string productSlug { get; set; }
        public string productName { get; set; }
        public string planId { get; set; }
        public string planName { get; set; }
        public int seats { get; set; }
        public string billingPeriod { get; set; }
        public DateTime timeStamp { get; set; }
        public string action { get; set; }
        public string oldPlanId { get; set; }
        public string oldPlanName { get; set; }
        public string newPlanId { get; set; }
        public string newPlanName { get; set; }
        /// <summary>
        /// These lifecycle timestamps cannot be null; a handler cannot tell a missing value from
        /// DateTime.MinValue.
        /// </summary>
        public DateTime cancelledAt { get; set; }
        public DateTime suspendedAt { get; set; }
        public DateTime reactivatedAt { get; set; }
        public DateTime terminatedAt { get; set; }
        public string terminationReason { get; set; }
        public DateTime cancellationInitiatedAt { get; set; }
        public DateTime renewedAt { get; set; }
    }

    public class OnboardingSubscriptionResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// Errors holds a ValidationResult object, not an array of message strings as several other
        /// responses use.
        /// </summary>
        public ValidationResult Errors { get; set; }
    }

    public class Igb2bOrgCreationCommand
    {
        public string SubscriptionId { get; set; }
        /// <summary>
        /// IsAnExistingUser defaults to false.
        /// </summary>
        public bool IsAnExistingUser { get; set; }
    }
}
