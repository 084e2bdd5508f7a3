/*
 * Describes one booked event and its participants for adding as contacts, with booking date and
 * time kept as strings.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AddHouseOfTorveraContactCommand
    {
        public Event Event { get; set; }
        public List<Participant> Participants { get; set; }
    }
    public class Event
    {
        public string Name { get; set; }
        public bool IsPublicEvent { get; set; }
        public string Location { get; set; }
        public string OrderId { get; set; }
        public string DateOfBooking { get; set; }
        public string TimeOfBooking { get; set; }
        /// <summary>
        /// Stored apart from Participants; nothing here keeps it equal to that list's count.
        /// </summary>
        public int TotalAttendees { get; set; }
    }
}
