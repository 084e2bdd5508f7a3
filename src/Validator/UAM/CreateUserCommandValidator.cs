/*
 * Checks a new user's email against the blacklisted domains in the ESignCustomOrgSettings record
 * of the caller's organization, and rejects phone numbers that contain spaces.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Dalsalix.Arc.Entities.DalsalixSignature;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.UAM;

public class CreateUserCommandValidator : AbstractValidator<CreateUserCommand>
{
    private readonly IRepository _repository;
    private readonly ISecurityContextProvider _securityContextProvider;
    public CreateUserCommandValidator(IRepository repository, ISecurityContextProvider securityContextProvider)
    {
        _repository = repository;
        _securityContextProvider = securityContextProvider;

        RuleFor(x => x.Email)
            .MustAsync(MustNotBeBlackListed).WithMessage("Email Domain is blacklisted");

        RuleFor(x => x.PhoneNumber)
            .Must(BeValidPhoneNumber).WithMessage("Phone number must not contain any spaces.");
    }


    public async Task<bool> MustNotBeBlackListed(string email, CancellationToken token)
    {
        SecurityContext sc = _securityContextProvider.GetSecurityContext();

        ESignCustomOrgSettings orgSettings = await _repository.GetItemAsync<ESignCustomOrgSettings>(x => x.OrganizationId == sc.OrganizationId);

        // With no settings record, no list or an empty list, every email passes, including ones
        // without an '@'.
        if (orgSettings == null || orgSettings.BlackListedDomains == null || orgSettings.BlackListedDomains.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < orgSettings.BlackListedDomains.Count; i++)
        {
            string bDomain = orgSettings.BlackListedDomains[i];
            string[] email_split = email.Split('@');
            // An address that does not split into exactly two parts on '@' fails outright once any
            // blacklisted domain exists; "a@b@c", for example, gives three parts.
            if (email_split.Length != 2)
            {
                return false;
            }
            if (bDomain == email_split[1])
            {
                return false;
            }
        }

        return true;
    }


    private bool BeValidPhoneNumber(string phoneNumber)
    {
        // A null phone number passes, and only a space character fails, so tabs or dashes are
        // allowed.
        if (phoneNumber == null)
        {
            return true;
        }
        return !phoneNumber.Contains(' ');
    }
}
