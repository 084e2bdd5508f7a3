/*
 * Payment record that extends EntityBase with a status, transaction id, method and card details.
 * CardInformationModel keeps a masked number, the expiry month and year as strings, holder data, a
 * country code and a hash value.
 */
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;

public class PaymentDetail : EntityBase
{
    public string PaymentStatus { get; set; }
    public string TransactionId { get; set; }
    public CardInformationModel CardDetails { get; set; }
    public string PaymentMethod { get; set; }
}

public class CardInformationModel
{
    public string MaskedNumber { get; set; }
    public string ExpYear { get; set; }
    public string ExpMonth { get; set; }
    public string HolderName { get; set; }
    public string HolderSegment { get; set; }
    public string CountryCode { get; set; }
    public string HashValue { get; set; }
}
