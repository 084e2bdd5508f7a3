/*
 * Shared marketplace values and helpers. It holds string constants for currency, payment provider,
 * tags, status text and mail purposes, with each mail purpose paired with a German variant. It
 * also holds culture and key tables, plus static helpers that build mail subjects and invoice
 * numbers. The invoice helpers read DateTime.Now, so their output depends on the local server date
 * at the time of the call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace
{
    public class MarketplaceConstants
    {
        public const string CURRENCY = "CHF";
        public const string PaymentProvider = "STRIPE";
        public const string MarketplaceUilmModuleName = "arc-marketplace";
        public const string MarketplaceUilmAppId = "00000000-0000-0000-0000-000000000000";
        public const string MarketplaceRequestTag = "Is-A-MarketplaceRequest";
        public const string MarketplaceConsumptionDetailTag = "Is-A-MarketplaceConsumptionDetail";
        public const string FreeTrialInLowerCase = "free trial";
        public const string MarketplaceLanguage = "NOT_SPECIFIED";
        public const string SubscriptionMailPurpose = "Marketplace_Subscription_Successfull";
        public const string SubscriptionMailPurposeGerman = "Marketplace_Subscription_Successfull_German";

        public const string SubscriptionAutoRenewalMailPurpose = "marketplace-subscription-auto-renewal";
        public const string SubscriptionAutoRenewalMailPurposeGerman = "marketplace-subscription-auto-renewal-german";

        public const string EnablingAutoRenewalPurpose = "marketplace-enable-auto-renewal";
        public const string EnablingAutoRenewalPurposeGerman = "marketplace-enable-auto-renewal-german";

        public const string DisablingAutoRenewalPurpose = "marketplace-disable-auto-renewal";
        public const string DisablingAutoRenewalPurposeGerman = "marketplace-disable-auto-renewal-german";

        public const string MarketplaceAuthorizationStatus = "AUTHORIZED";

        public const string MarketplaceRequestEnglish = "Marketplace_Request";
        public const string MarketplaceRequestGerman = "Marketplace_Request_German";


        public const string MarketplaceReminderForAutoRenewalPlanGerman = "marketplace-reminder-for-auto-renewal-german";
        public const string MarketplaceReminderForAutoRenewalPlan = "marketplace-reminder-for-auto-renewal";
        public const string ActionNotPerformed = "Action has not been performed!";

        public const int MarketplaceRequestValidityInDays = -7;
        public const string FreeSignatureIdentifier = "free_signature";
        public const string ArcSchedulerQueue = "ArcSchedulerQueue";
        /// <summary>
        /// Maps the two supported culture codes, also held in LanguageDE and LanguageEN, to
        /// two-letter codes. An unlisted culture is absent, so an indexer lookup throws
        /// KeyNotFoundException while TryGetValue returns false. Static readonly fixes only the
        /// reference, so entries can still be added or changed at run time.
        /// </summary>
        public static readonly Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>
        {
            { "de-DE", "de" },
            { "en-US", "en" }
        };

        public const string LanguageDE = "de-DE";
        public const string LanguageEN = "en-US";

        /// <summary>
        /// Seventeen upper-case keys kept in list order. Like the dictionary, the list itself can
        /// still be changed.
        /// </summary>
        public static readonly List<string> LanguageKeys = new List<string>()
        {
            "COMPANY_NAME",
            "POSTBOX_ADDRESS",
            "COMPANY_ADDRESS",
            "INVOICE",
            "ROAD_NO",
            "PAYMENT_DATE",
            "TRANSACTION_ID",
            "DESCRIPTION",
            "SERVICE_PERIOD",
            "TOTAL",
            "PACKAGE",
            "CURRENCY",
            "SUBTOTAL",
            "TAX_PERCENTAGE",
            "TOTAL_CAPITALIZE",
            "PAYMENT_METHOD",
            "CREDIT_CARD_ENDING_IN"
        };


        public const string AInCapital = "A";

        /// <summary>
        /// Example: ("Sign", "Basic", "monthly") gives "Sign - Basic Package (monthly)".
        /// </summary>
        public static string PackageDetailSubejct(string appName, string packageName, string tenor)
        {
            return $"{appName} - {packageName} Package ({tenor})";
        }

        /// <summary>
        /// Generates the new invoice number from the first part of the given one, the current date and 'A'
        /// </summary>
        public static string GetNewInvoiceNumber(string invoiceNo)
        {
            // Only the text before the first hyphen is kept: "ABC-123-X" splits into ABC, 123 and
            // X, and Take(1) leaves "ABC". A value with no hyphen is kept whole.
            var invoiceNoParts = invoiceNo.Split('-');
            var invoiceKeyValue = string.Join("", invoiceNoParts.Take(1));
            DateTime dateTime = DateTime.Now;
            // Day and month are written without zero padding and the year as its last two digits,
            // so the result reads "ABC-<day><month><yy>-A".
            return $"{invoiceKeyValue}-{dateTime.Day}{dateTime.Month}{dateTime.Year.ToString().Substring(2, 2)}-{AInCapital}";
        }

        public static string GetInvoiceNumber(string appName, string packageName)
        {
            DateTime dateTime = DateTime.Now;
            // Each hyphen-separated part of appName contributes its first character, and empty
            // parts from doubled or edge hyphens contribute nothing, so "sign-app" gives "sa".
            var appNameParts = appName.Split('-').Select(s => string.IsNullOrEmpty(s) ? "" : s.Substring(0, 1));
            // packageName must have at least one character, or Substring throws. With packageName
            // "basic", the example becomes "APPSAB-<day><month><yy>" after ToUpper.
            return $"APP{string.Join("", appNameParts)}{packageName.Substring(0, 1)}-{dateTime.Day}{dateTime.Month}{dateTime.Year.ToString().Substring(2, 2)}".ToUpper();
        }
    }
}
