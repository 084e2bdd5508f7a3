/*
 * Registers the discount factory, DiscountHelper and TryFreeSignatureDiscount as singletons, so
 * each resolves to one shared instance per container.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Strategies;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount
{
    public static class DiscountProviderCollectionExtensions
    {
        public static void AddDiscountProviders(this IServiceCollection container)
        {
            _ = container.AddSingleton<IDiscountFactory, DiscountFactory>();
            // As a singleton, DiscountHelper receives the root IServiceProvider and resolves the
            // email command handler from it on each send.
            _ = container.AddSingleton<IDiscountHelper, DiscountHelper>();
            _ = container.AddSingleton<TryFreeSignatureDiscount>();
        }
    }
}
