/*
 * Validates a webhook configuration. It requires a URL and a defined verb, and it requires a
 * payload only when the verb is Post.
 */
#region

using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;

#endregion

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class WebhookConfigCommandValidator : AbstractValidator<WebhookConfig>
{
    public WebhookConfigCommandValidator()
    {
        RuleFor(x => x.URL).NotNull().NotEmpty();
        RuleFor(x => x.Payload).NotNull().NotEmpty().When(x => x.Verb == Verb.Post);
        RuleFor(x => x.Verb).IsInEnum();
    }
}
