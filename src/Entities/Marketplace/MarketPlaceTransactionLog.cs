/*
 * Stored log row for one step of a marketplace payment. It ties a TransactionStep and a payment
 * initialize id to an organization, the command and response as text, and a success flag.
 */
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
[BsonIgnoreExtraElements]
public class MarketPlaceTransactionLog : EntityBase
{
    public TransactionStep TransactionStep { get; set; }
    public string PaymentInitializeId { get; set; }
    public string OrganizationId { get; set; }
    public string Response { get; set; }
    public bool Success { get; set; }
    public string Command { get; set; }
}
