/*
 * Validates an aggregated e-signature request by checking the document id, the owner and the
 * template name directly. Each file and each signatory is handed to an injected child validator,
 * and the signatory validator in turn checks each coordinate. Both child validators come in
 * through the constructor, so they must be available wherever this one is built.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class PerformAggregatedEsignatureCommandValidator : AbstractValidator<PerformAggregatedEsignatureCommand>
{
    public PerformAggregatedEsignatureCommandValidator(FileValidator fileValidator, SignatoryWithCoordinatesValidator signatoryWithCoordinatesValidator)
    {
        RuleFor(x => x.DocumentId).NotNull().NotEmpty();

        RuleFor(x => x.DocumentOwner).NotNull();
        // WithMessage replaces only the NotEmpty text here; NotNull keeps its default message.
        RuleFor(x => x.DocumentOwner.Email).NotNull().NotEmpty().WithMessage("DocumentOwner.Email can not be null or empty.");
        RuleFor(x => x.DocumentOwner.FirstName).NotNull().NotEmpty().WithMessage("DocumentOwner.FirstName can not be null or empty.");
        
        RuleFor(x => x.FilesToBeSigned).NotNull().WithMessage("FilesToBeSigned can not be null.");
        RuleForEach(x => x.FilesToBeSigned).SetValidator(fileValidator);

        RuleFor(x => x.SignatoryWithCoordinates).NotNull().WithMessage("SignatoryWithCoordinates can not be null.");
        RuleForEach(x => x.SignatoryWithCoordinates).SetValidator(signatoryWithCoordinatesValidator);

        RuleFor(x => x.RolloutDocumentTemplateName).NotNull().NotEmpty().WithMessage("RolloutDocumentTemplateName can not be null or empty.");
    }
}
