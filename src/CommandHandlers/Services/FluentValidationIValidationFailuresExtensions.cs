/*
 * Adds shorthand for appending a failure to a FluentValidation result, either without a property
 * name (an empty string) or with a named property.
 */
using FluentValidation.Results;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services
{
    public static class FluentValidationIValidationFailuresExtensions
    {
        public static void Add(this ValidationResult validationResult, string errorMessage)
        {
            validationResult.Errors.Add(new ValidationFailure(string.Empty, errorMessage));
        }

        public static void Add(this ValidationResult validationResult, string propertyName, string errorMessage)
        {
            validationResult.Errors.Add(new ValidationFailure(propertyName, errorMessage));
        }
    }
}
