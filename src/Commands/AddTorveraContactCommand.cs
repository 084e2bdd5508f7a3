/*
 * Flat data carrier for a shop customer. It has no logic or checks, so every string may be null
 * and IsDoubleOptIn defaults to false.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// A Torvera web shop customer; DateOfBirth is day/month/year text.
/// </summary>
public class AddTorveraContactCommand
{
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string DateOfBirth { get; set; }
    public string Nationality { get; set; }
    public string Shop { get; set; }
    public string JoinedFrom { get; set; }
    public bool IsDoubleOptIn { get; set; }
    /// <summary>
    /// Shipping and billing each carry street, state, postal code and country, but no city or
    /// address line.
    /// </summary>
    public string ShippingStreet { get; set; }
    public string ShippingState { get; set; }
    public string ShippingPostalCode { get; set; }
    public string ShippingCountry { get; set; }
    public string BillingStreet { get; set; }
    public string BillingState { get; set; }
    public string BillingPostalCode { get; set; }
    public string BillingCountry { get; set; }
}
