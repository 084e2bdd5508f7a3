/*
 * Describes one campaign audience segment as a set of filter criteria, together with the email
 * template to use for that segment.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities
{
    public class ArcCampaignSegment
    {
        /// <summary>
        /// Most criteria use the string criterion type, including the order dates and date of
        /// birth.
        /// </summary>
        public SegmentationCriteriaString Sex { get; set; }
        public SegmentationCriteriaString LeadType { get; set; }
        public SegmentationCriteriaString MetaTags { get; set; }
        public SegmentationCriteriaString JoinedForm { get; set; }
        /// <summary>
        /// Age is the one criterion expressed as a range through Between rather than as a string
        /// criterion.
        /// </summary>
        public Between AgeBeetween { get; set; }
        public SegmentationCriteriaString MonthOfBirth { get; set; }
        public SegmentationCriteriaString Country { get; set; }
        public SegmentationCriteriaString City { get; set; }
        public SegmentationCriteriaString PostalCode { get; set; }
        public SegmentationCriteriaString LanguageFilter { get; set; }
        public SegmentationCriteriaString MaritalStatus { get; set; }
        /// <summary>
        /// Creation date is the one criterion using the date-time criterion type.
        /// </summary>
        public SegmentationCriteriaDateTime CreateDate { get; set; }
        public SegmentationCriteriaString TotalOrderAmout { get; set; }
        public SegmentationCriteriaString OrderDate { get; set; }
        public SegmentationCriteriaString LastOrderDate { get; set; }
        public SegmentationCriteriaString SKU { get; set; }
        public SegmentationCriteriaString Member { get; set; }
        public SegmentationCriteriaString DateOfBirth { get; set; }
        /// <summary>
        /// Each segment carries its own template, so different segments of the same campaign can
        /// use different emails.
        /// </summary>
        public EmailTemplateInfo EmailTemplateInfo { get; set; }
    }

    /// <summary>
    /// Identifies an email template by an external id and template value, plus the name and subject
    /// used with it.
    /// </summary>
    public class EmailTemplateInfo
    {
        public string ExternalEmailTemplateId { get; set; }
        public string ExternalEmailTemplate { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
    }
}
