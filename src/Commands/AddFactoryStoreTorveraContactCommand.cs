/*
 * Flat data carriers for a store order and its line items. There is no logic or validation, so
 * strings and lists may be null and numbers default to 0.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

/// <summary>
/// A factory store order with its customer. Date is the order date as text; OrderId also keys the
/// stored order.
/// </summary>
public class AddFactoryStoreTorveraContactCommand
{
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string DateOfBirth { get; set; }
    public string Shop { get; set; }
    public string JoinedFrom { get; set; }
    public bool IsDoubleOptIn { get; set; }
    /// <summary>
    /// Free-form tag strings. Nothing here restricts their values.
    /// </summary>
    public string[] Tags { get; set; }
    public string BillingAddressLine { get; set; }
    public string BillingStreet { get; set; }
    public string BillingCity { get; set; }
    public string BillingState { get; set; }
    public string BillingPostalCode { get; set; }
    public string BillingCountry { get; set; }
    /// <summary>
    /// The shipping fields are separate from billing. Nothing here copies one set into the other.
    /// </summary>
    public string ShippingAddressLine { get; set; }
    public string ShippingStreet { get; set; }
    public string ShippingCity { get; set; }
    public string ShippingState { get; set; }
    public string ShippingPostalCode { get; set; }
    public string ShippingCountry { get; set; }
    public int OrderId { get; set; }
    public string Date { get; set; }
    /// <summary>
    /// Stored as given. Nothing here checks it against the sum of the Products lines.
    /// </summary>
    public double TotalValue { get; set; }
    public string Currency { get; set; }
    public List<Product> Products { get; set; }
}

/// <summary>
/// One order line with its id, name, quantity, unit price and discount.
/// </summary>
public class Product
{
    public int ProductId { get; set; }
    public string ProductName { get; set; }
    public int Quantity { get; set; }
    public double UnitPrice { get; set; }
    /// <summary>
    /// A plain double. Nothing here says whether it is an amount or a percentage.
    /// </summary>
    public double Discount { get; set; }
}
