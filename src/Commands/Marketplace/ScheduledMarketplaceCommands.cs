namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// The scheduled marketplace jobs carry no data; each run works on what the repository finds.
    /// </summary>
    public class RenewMarketplacePlanCommand
    {
    }

    public class CheckMarketplacePlanValidityCommand
    {
    }

    public class AutoRenewalReminderCommand
    {
    }

    public class PaymentExpirationForExternalSignupCommand
    {
    }
}
