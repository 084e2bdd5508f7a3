namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// A contact form entry from a Torvera web store. Dates are free text: DateOfBirth as
/// day/month/year, CreatedDate as any parseable date.
/// </summary>
public class CreateContactForTorveraCommand
{
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string CompanyName { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string AddressLine { get; set; }
    public string City { get; set; }
    public string PostalCode { get; set; }
    public string Country { get; set; }
    public string Subject { get; set; }
    public string Message { get; set; }
    public string CreatedDate { get; set; }
    public string DateOfBirth { get; set; }
    public string StoreId { get; set; }
    public string WebsiteId { get; set; }
    public string CreatedIn { get; set; }
}
