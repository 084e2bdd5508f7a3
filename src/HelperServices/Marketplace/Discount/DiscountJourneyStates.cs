/*
 * Names of journey states; SendEmail appends the state to the template name and sends nothing at
 * END.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount
{
    public class DiscountJourneyStates
    {
        public const string INITIAL = "INITIAL";
        public const string FIVE_DAY_REMINDER = "5_DAY_REMINDER";
        public const string TEN_DAY_REMINDER = "10_DAY_REMINDER";
        public const string END = "END";
    }
}
