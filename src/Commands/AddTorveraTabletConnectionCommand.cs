namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// A contact taken on a store tablet; StoreId picks the shop and country of the lead.
/// </summary>
public class AddTorveraTabletConnectionCommand
{
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Gender { get; set; }
    public string LeadType { get; set; }
    public string JoinedFrom { get; set; }
    public bool IsDoubleOptIn { get; set; }
    public int StoreId { get; set; }
    public string AddressLine { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public string Country { get; set; }
}
