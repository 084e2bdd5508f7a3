/*
 * Event with only a success flag and a MessageCoRelationId.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    internal class ContactsExcelImportExportEvent : IEvent
    {
        public bool Success { get; set; }
        public string MessageCoRelationId { get; set; }
    }
}
