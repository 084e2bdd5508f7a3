/*
 * Picks the discount provider for a discount source, so callers use one IDiscountProvider contract
 * whatever the source.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using MongoDB.Bson;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;

public interface IDiscountFactory
{
    IDiscountProvider GetDiscountProvider(DiscountSourcesEnum source);
}
