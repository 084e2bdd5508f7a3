/*
 * Gathers a meeting's details and its attendees for a consent email, each attendee carrying
 * separate yes, no and maybe links.
 */
using System.Collections.Generic;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class MeetingConsentEmailCommand
    {
        public string MeetingDescription { get; set; }
        public string MeetingCatagory { get; set; }
        public string MeetingSubCatagory { get; set; }
        public string MeetingSubject { get; set; }
        public string MeetingLink { get; set; }
        public string Creator { get; set; }
        public string Location { get; set; }
        public string Guests { get; set; }
        /// <summary>
        /// Start, end and date are separate strings read together with TimeZone; nothing here
        /// parses or checks them.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Date { get; set; }
        public string Purpose { get; set; }
        public string Language { get; set; }
        public string FileId { get; set; }
        public string TimeZone { get; set; }
        /// <summary>
        /// Not initialized, so it is null unless the caller supplies attendees.
        /// </summary>
        public List<Attendee> Attendees { get; set; }
    }
    /// <summary>
    /// One recipient, with a name, an email and one link per reply option.
    /// </summary>
    public class Attendee
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string YesUrl { get; set; }
        public string NoUrl { get; set; }
        public string MaybeUrl { get; set; }
    }
}
