/*
 * Holds string codes that identify scheduled jobs. Field names and values differ in places:
 * CheckMarketplacePlanValidityIdentifier holds "CheckMarketPlacePlanValidity" and
 * AccountDeletionIdentifier holds "AccountDeletionJob". Code matching on these should therefore
 * use the fields rather than retyped text.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers.Contracts;

public static class JobIdentifierCodes
{
    public static readonly string TaskReminderIdentifier = "TaskReminder";
    public static readonly string AutoRenewalReminderIdentifier = "AutoRenewalReminder";
    public static readonly string RenewMarketplacePlanIdentifier = "RenewMarketplacePlan";
    public static readonly  string CheckMarketplacePlanValidityIdentifier = "CheckMarketPlacePlanValidity";
    public static readonly  string PaymentExpirationForExternalSignupIdentifier = "PaymentExpirationForExternalSignupIdentifier";
    public static readonly  string AccountDeletionIdentifier = "AccountDeletionJob";
    public static readonly string DiscountEmailingProcess = "SendRecurringDiscountEmail";
    public static readonly string SendScheduledABTestCampaignIdentifier = "SendScheduledABTestCampaign";
    public static readonly string SendWinningABTestCampaignIdentifier = "SendWinningABTestCampaign";
}
