/*
 * Finds the FluentValidation validator registered for the message type in the service container
 * and runs it asynchronously.
 */
using System;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.DependencyInjection;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices
{
    public class ValidationHelper : IValidationHelper
    {
        private readonly IServiceProvider _serviceProvider;

        public ValidationHelper(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public Task<ValidationResult> Validate<TMessage>(TMessage message)
        {
            // A validator for TMessage must be registered; otherwise GetService yields null and
            // the call below throws a NullReferenceException.
            var validator = _serviceProvider.GetService<IValidator<TMessage>>();

            return validator!.ValidateAsync(message);
        }
    }
}
