/*
 * Asynchronously validates a message of any type and returns a FluentValidation result.
 */
using FluentValidation.Results;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public interface IValidationHelper
{
    Task<ValidationResult> Validate<TMessage>(TMessage message);
}
