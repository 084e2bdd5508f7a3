/*
 * Holds one attendee's name, contact and billing fields, tags, shop and signup source as plain
 * settable properties.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// One attendee of a House of Torvera event booking.
/// </summary>
public class Participant
{
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    /// <summary>
    /// The date of birth is a string, not a DateTime, so no date format is checked here.
    /// </summary>
    public string DateOfBirth { get; set; }
    public string BillingAddressLine { get; set; }
    public string BillingStreet { get; set; }
    public string BillingCity { get; set; }
    public string BillingState { get; set; }
    public string BillingPostalCode { get; set; }
    public string BillingCountry { get; set; }
    public string[] Tags { get; set; }
    public string Shop { get; set; }
    public string JoinedFrom { get; set; }
    public bool IsDoubleOptIn { get; set; }
}
