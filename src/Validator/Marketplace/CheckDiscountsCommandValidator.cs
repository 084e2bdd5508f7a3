/*
 * Requires a non-empty list of discount sources, each of which must parse as a DiscountSourcesEnum
 * name.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

public class CheckDiscountsCommandValidator : AbstractValidator<CheckDiscountsCommand>
{
	public CheckDiscountsCommandValidator()
	{
        RuleFor(x=>x.Sources).NotEmpty();
        RuleFor(x => x.Sources).Must(BeValidDiscountSource);
    }

    private bool BeValidDiscountSource(string[] sources)
    {
        // A null list passes here, which leaves the NotEmpty rule to report it.
        if (sources == null)
        {
            return true;
        }

        foreach(var source in sources)
        {
            // One unparsable entry fails the whole list; TryParse also accepts numeric strings
            // such as "2".
            if (!Enum.TryParse<DiscountSourcesEnum>(source, out _))
            {
                return false;
            }
        }

        return true;
    }
}
