/*
 * Reuses the external campaign request as a command; the response holds a campaign id or an error.
 */
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCampaign;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class MakeCampaignCommand : Dalsalix.Blocks.Business.Signature.Services.Entities.ArcCampaignExternalRequest
    {
    }

    public class MakeCampaignResponse
    {
        public string CampaignId { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// True only for a non-blank CampaignId with a blank Error; "c1" with null Error is true,
        /// "c1" with error text is false.
        /// </summary>
        public bool Success => !string.IsNullOrWhiteSpace(CampaignId) && string.IsNullOrWhiteSpace(Error);
    }

}
