/*
 * Builds command responses fluently. Build returns an empty MarketplaceResponse, and each With
 * method sets one part of it and returns the same instance, so calls chain, as in
 * Build().WithResult(x).WithStatusCode(HttpStatusCode.OK). Errors go through the inherited
 * SetError, and the status goes into the inherited HttpStatusCode.
 */
using System.Net;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class MarketplaceResponse : CommandResponse
    {
        public object? Data { get; set; }
        public string? Message { get; set; }

        public MarketplaceResponse WithMessage(string message)
        {
            Message = message;
            return this;
        }

        public MarketplaceResponse WithResult(object result)
        {
            Data = result;
            return this;
        }

        public MarketplaceResponse WithError(string errorMessage)
        {
            // Passes an empty property name, so the message is recorded as an error not tied to
            // any property.
            SetError(string.Empty, errorMessage);
            return this;
        }

        public MarketplaceResponse WithErrors(ErrorSpecification[] errorSpecifications)
        {
            // Adds one error per entry, in array order. An empty array adds none, and a null array
            // throws as soon as foreach starts.
            foreach (var errorSpecification in errorSpecifications)
            {
                SetError(errorSpecification.PropertyName, errorSpecification.ErrorMessage);
            }
            return this;
        }

        public MarketplaceResponse WithStatusCode(HttpStatusCode code)
        {
            HttpStatusCode = code;
            return this;
        }
    }
    public class ErrorSpecification
    {
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
    }
    public static class MarketplaceCustomResponse
    {
        public static MarketplaceResponse Build()
        {
            return new MarketplaceResponse();
        }
    }
}
