/*
 * Validates a discount email command. Five fields must be non-empty, and one async rule over the
 * whole command checks the person's discount journey. That rule looks up the person by user id and
 * then the journey record for that discount and person. It rejects the command only when the
 * initial mail was already sent and the command asks for the initial promotion again.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class SendDiscountEmailCommandValidator : AbstractValidator<SendDiscountEmailCommand>
    {
        private readonly IRepository _repository;
        private readonly IRequestRepository _requestRepository;

        public SendDiscountEmailCommandValidator(IRepository repository, IRequestRepository requestRepository)
        {
            _repository = repository;
            _requestRepository = requestRepository;
            RuleFor(x => x.DiscountId).NotEmpty();
            RuleFor(x => x.EmailTemplate).NotEmpty();
            RuleFor(x => x.BodyDataContext).NotEmpty();
            RuleFor(x => x.SubjectDataContext).NotEmpty();
            RuleFor(x => x.UserId).NotEmpty();
            // Registered on the whole command because the check needs UserId, DiscountId and
            // InitialPromotion together.
            RuleFor(x => x).MustAsync(BeAValidJourney);
        }

        private async Task<bool> BeAValidJourney(SendDiscountEmailCommand command, CancellationToken token)
        {
            var personExists = await _requestRepository.GetPersonByUserId(command.UserId);
       
            var discountJourney =
                _repository.GetItem<DiscountJourneyData>(x =>
                    x.DiscountId == command.DiscountId && x.PersonId == personExists!.ItemId);
            // For example, InitialMailSent true with InitialPromotion true fails, while
            // InitialPromotion false or null passes, and so does a missing journey record.
            if (discountJourney != null && discountJourney.InitialMailSent && command.InitialPromotion == true)
            {
                return false;
            }

            return true;
        }
    }
}
