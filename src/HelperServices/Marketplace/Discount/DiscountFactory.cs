/*
 * Picks the discount provider for a discount source. The first-try source resolves
 * TryFreeSignatureDiscount from the container, so it is null if that type is not registered. The
 * ten-days-mail source builds a new SignatureUnusedDiscount on each call, with its constructor
 * dependencies taken from the provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Strategies;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount;

public class DiscountFactory : IDiscountFactory
{
    private readonly IServiceProvider _serviceProvider;

    public DiscountFactory(
        IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IDiscountProvider GetDiscountProvider(DiscountSourcesEnum source)
    {
        // Any source without an arm yields null, so callers must check the result.
        return source switch
        {
            DiscountSourcesEnum.FREE_APP_FIRST_TRY_DISCOUNT => _serviceProvider.GetService<TryFreeSignatureDiscount>(),
            DiscountSourcesEnum.FREE_APP_TEN_DAYS_MAIL => ActivatorUtilities.CreateInstance<SignatureUnusedDiscount>(_serviceProvider),
            _ => null,
        };
    }
}
