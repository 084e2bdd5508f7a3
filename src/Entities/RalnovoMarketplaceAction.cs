/*
 * Stored record of one marketplace action on a subscription. It holds who started the action, the
 * customer, the publisher, the product, the plan, the seat count, the billing period, a time stamp
 * and an Action string. Fields for old and new plans and the times of cancellation, suspension,
 * reactivation, termination and renewal all sit on this one record type.
 */
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class RalnovoMarketplaceAction : EntityBase
{
    public string ActivityId { get; set; }
    public string SubscriptionId { get; set; }
    public string CustomerId { get; set; }
    public string CustomerName { get; set; }
    public string InitiatedById { get; set; }
    public string InitiatedByName { get; set; }
    public string InitiatedByEmail { get; set; }
    public string PublisherId { get; set; }
    public string PublisherName { get; set; }
    public string ProductId { get; set; }
    public string ProductSlug { get; set; }
    public string ProductName { get; set; }
    public string PlanId { get; set; }
    public string PlanName { get; set; }
    public int Seats { get; set; }
    public string BillingPeriod { get; set; }
    public DateTime TimeStamp { get; set; }
    public string Action { get; set; }
    public string OrganizationId { get; set; }
    public string OldPlanId { get; set; }
    public string OldPlanName { get; set; }
    public string NewPlanId { get; set; }
    public string NewPlanName { get; set; }
    /// <summary>
    /// These DateTime properties are not nullable, so an event that never happened leaves
    /// default(DateTime), which is DateTime.MinValue, instead of null.
    /// </summary>
    public DateTime CancelledAt { get; set; }
    public DateTime SuspendedAt { get; set; }
    public DateTime ReactivatedAt { get; set; }
    public DateTime TerminatedAt { get; set; }
    public string TerminationReason { get; set; }
    public DateTime CancellationInitiatedAt { get; set; }
    public DateTime RenewedAt { get; set; }
}
