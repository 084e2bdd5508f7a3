namespace Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace
{
    /// <summary>
    /// Discount sources; a discount's Identifier holds one of these names.
    /// </summary>
    public enum DiscountSourcesEnum
    {
        FREE_APP_FIRST_TRY_DISCOUNT,
        FREE_APP_TEN_DAYS_MAIL
    }
}
