/*
 * Fluent builder over CommandResponse: CustomTokenResponse.Build returns a fresh instance, and
 * each With method mutates that same instance and returns it, so calls chain in any order, for
 * example Build().WithResult(data).WithStatusCode(HttpStatusCode.OK). Error and status setters
 * write into the inherited response state.
 */
using System.Net;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Token
{
    public class TokenCustomResponse : CommandResponse
    {
        public object Data { get; set; }
        public string Message { get; set; }

        public TokenCustomResponse WithMessage(string message)
        {
            Message = message;
            return this;
        }

        public TokenCustomResponse WithResult(object result)
        {
            Data = result;
            return this;
        }

        public TokenCustomResponse WithError(string errorMessage)
        {
            // Records the message under an empty property name, so it is not tied to any field.
            SetError("", errorMessage);
            return this;
        }

        public TokenCustomResponse WithErrors(ErrorSpecification[] errorSpecifications)
        {
            // Adds one error per specification in array order; the array must not be null, since
            // foreach over a null array throws.
            foreach (var errorSpecification in errorSpecifications)
                SetError(errorSpecification.PropertyName, errorSpecification.ErrorMessage);
            return this;
        }

        public TokenCustomResponse WithStatusCode(HttpStatusCode code)
        {
            // Writes the inherited HttpStatusCode property, overwriting any earlier value.
            HttpStatusCode = code;
            return this;
        }
    }

    public class ErrorSpecification
    {
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
    }

    public static class CustomTokenResponse
    {
        public static TokenCustomResponse Build()
        {
            return new TokenCustomResponse();
        }
    }
}
