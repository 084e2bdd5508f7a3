/*
 * Contract for one discount source. It can calculate a discount, validate it, avail it for a
 * person, and start or move that person's discount journey between states. GetDiscountFromDatabase
 * is synchronous and reads from a given tenant database under a security context.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using MongoDB.Driver;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;

public interface IDiscountProvider
{
    Task<MarketplaceDiscount> Calculate();

    Task<bool> Validate(string discountId);

    Task<MarketplaceAvailedDiscount> Avail(string discountId, string personId);

    Task<bool> StartDiscountJourney(string discountId, string personId);

    Task<bool> UpdateDiscountJourney(string discountId, string personId, string currentState, string newState);

    MarketplaceDiscount GetDiscountFromDatabase(SecurityContext securityContext, IMongoDatabase tenantDatabase);
}
