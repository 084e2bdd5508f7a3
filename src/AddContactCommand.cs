/*
 * Plain data carrier for one contact. It has only settable properties and no logic or validation,
 * so any string or list may be null. Any bool defaults to false and any int to 0 unless the sender
 * sets it.
 */
namespace Dalsalix.Blocks.Business.Signature
{
    /// <summary>
    /// A contact to add or merge as a lead: built from a lead by LeadHelperService for the lead
    /// queue, and handled here by AddContactCommandHandler.
    /// </summary>
    public class AddContactCommand
    {
        public string ItemId { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// Kept as text. Nothing here parses or checks its format.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string Designation { get; set; }
        public string CompanyName { get; set; }
        public string AddressLine { get; set; }
        public string Street { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Nationality { get; set; }
        public string MaritalStatus { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// Sits beside the single Language string, and nothing here keeps the two in step.
        /// </summary>
        public List<string> Languages { get; set; }
        public string JoinedFrom { get; set; }
        public string ContactSource { get; set; }
        public string ExternalId { get; set; }
        public string ProposedUserId { get; set; }
        public bool IsDoubleOptIn { get; set; }
        public bool SubscriptionStatus { get; set; }
        public bool IsAvailable { get; set; }
        public bool KYCVerification { get; set; }
        /// <summary>
        /// ConnectionsBought and TotalConnections are independent counts. No rule here ties one to
        /// the other.
        /// </summary>
        public int ConnectionsBought { get; set; }
        public int TotalConnections { get; set; }
        public string Experiences { get; set; }
        public List<string> Skills { get; set; }
        public List<string> MatchingSkills { get; set; }
        /// <summary>
        /// A separate count. Nothing here derives it from Skills.Count, so the two can disagree.
        /// </summary>
        public int NumberOfSkills { get; set; }
        public List<string> MetaTags { get; set; }
        public List<string> LeadType { get; set; }
        public string FacebookUrl { get; set; }
        public string LinkedInUrl { get; set; }
        public string YoutubeUrl { get; set; }
        public string InstagramUrl { get; set; }
        public string TwitterUrl { get; set; }
    }
}
