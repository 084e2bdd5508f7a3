/*
 * Named steps of a marketplace billing transaction in declaration order, from the Stripe call to
 * invoice generation, numbered from zero.
 */
using DalsalixBlocks.Genesis.Framework.Definitions.ModelProperty;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Billing;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;

public enum TransactionStep
{
    CallingToStripe,
    PaymentValidate,
    UpdateConsumtion,
    FeatureTurnOn,
    InvoiceGenaration
}
