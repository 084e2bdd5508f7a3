/*
 * Contract for the steps of sending a discount email. It checks whether the discount was availed,
 * works out the current and new journey states, loads the person, sends the email for a state,
 * records the state change through a provider, and removes a schedule that has already run. It
 * also handles a free-app discount event.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using System.Threading.Tasks;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using Dalsalix.Blocks.Business.Signature.Services.Events;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;

public interface IDiscountHelper
{
    /// <summary>
    /// Takes the provider and the Person explicitly, whereas the provider's own method of this name
    /// takes a person id.
    /// </summary>
    Task<bool> UpdateDiscountJourney(IDiscountProvider provider, string discountId, Person person, string currentState, string newState);

    (string currentState, string newState) GetDiscountState(SendDiscountEmailCommand command, Person person, bool discountAvailed);

    Task<bool> IsDiscountAvailed(SendDiscountEmailCommand command);

    Task<bool> SendEmail(SendDiscountEmailCommand command, Person person, string state);
    Task<Person> GetCurrentPerson(string userId);

    Task<bool> RemoveRanSchedule(string scheduleId);


    Task<bool> ProcessFreeAppDiscount(FreeAppEvent @event);
}
