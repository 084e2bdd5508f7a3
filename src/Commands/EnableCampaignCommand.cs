namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// Sent to the campaign service's queue after a sign-up is confirmed.
    /// </summary>
    public class EnableCampaignCommand
    {
    }

    /// <summary>
    /// One lead of a lead request.
    /// </summary>
    public class TheLead
    {
    }
}
