/*
 * Decides whether the calling user may avail a marketplace discount. DiscountId must be non-empty
 * and pass BeValidDiscount. That check reads the caller's organization and user id from the
 * security context. It then checks, in order, that the discount is live for that organization,
 * that the user maps to a person, and that this person has not availed it before.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

public class AvailDiscountCommandValidator : AbstractValidator<AvailDiscountCommand>
{
    private readonly IRepository _repository;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IRequestRepository _requestRepository;
    private readonly ILogger<AvailDiscountCommandValidator> _logger;
    public AvailDiscountCommandValidator(IRepository repostory, IRequestRepository requestRepository, ISecurityContextProvider securityContextProvider
        , ILogger<AvailDiscountCommandValidator> logger)
    {
        _repository = repostory;
        _requestRepository = requestRepository;
        _logger = logger;
        _securityContextProvider = securityContextProvider;

        RuleFor(x=>x.DiscountId).NotEmpty();
        RuleFor(x => x.DiscountId)
            .MustAsync(BeValidDiscount).WithMessage("This discount is not applicable for you.");


    }

    private async Task<bool> BeValidDiscount(string discountId, CancellationToken cancellationToken)
    {
        var securityContext = _securityContextProvider.GetSecurityContext();

        // A match needs the caller's organization or a null organization, which opens the discount
        // to everyone. The date window is inclusive at both ends, so a discount whose ValidUntil
        // equals now still counts.
        var foundDiscount = _repository.GetItem<MarketplaceDiscount>(x => x.ItemId == discountId && (x.OrganizationId == securityContext.OrganizationId || x.OrganizationId == null)
            && x.ValidFrom <= DateTime.UtcNow && x.ValidUntil >= DateTime.UtcNow);
        
        if (foundDiscount == null)
        {
            _logger.LogInformation("++Discount validity check failed");
            return false;
        }

        var person=await _requestRepository.GetPersonByUserId(securityContext.UserId);
        if (person == null)
        {
            _logger.LogInformation("++person does not exist");
            return false;
        }

        // A discount counts as already used when any availed record for it lists this person's
        // ItemId, even if other people share that record.
        var availedDiscount = _repository.GetItem<MarketplaceAvailedDiscount>(x => x.DiscountId == discountId && x.PersonIds.Contains(person.ItemId));
        if (availedDiscount != null)
        {
            _logger.LogInformation("++Discount already availed!!");
            return false;
        }

        return true;
    }
}
