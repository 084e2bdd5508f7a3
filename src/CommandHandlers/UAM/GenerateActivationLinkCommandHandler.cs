/*
 * Exchanges a request id and OTP for an account activation link. HandleAsync checks the payload,
 * finds the request id in the key store, splits its stored value into email and OTP, and compares
 * the OTP. It then requires an existing but inactive user with that email and a site for the
 * context's SiteId. GenerateActivateUri stores the serialized user under a new random key with an
 * expiry and builds the link from the site's activation URL. The request id is removed only after
 * that, so any failed check leaves it in place for another attempt.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class GenerateActivationLinkCommandHandler : ICommandHandler<GenerateActivationLinkCommand, GenerateActivationLinkResponse>
    {
        private readonly ILogger<GenerateActivationLinkCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IVerifyUserAccountService _verifyUserAccountService;
        private readonly IKeyStore _keyStore;
        private readonly IRepository _repository;
        private readonly ITenants _tenants;
        public GenerateActivationLinkCommandHandler(ILogger<GenerateActivationLinkCommandHandler> logger, ISecurityContextProvider securityContextProvider, IVerifyUserAccountService verifyUserAccountService, IKeyStore keyStore, IRepository repository, ITenants tenants)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _verifyUserAccountService = verifyUserAccountService;
            _keyStore = keyStore;
            _repository = repository;
            _tenants = tenants;
        }

        public GenerateActivationLinkResponse Handle(GenerateActivationLinkCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<GenerateActivationLinkResponse> HandleAsync(GenerateActivationLinkCommand command)
        {
            if (string.IsNullOrWhiteSpace(command.RequestId) || string.IsNullOrWhiteSpace(command.Otp))
            {
                return GenerateActivationLinkResponse.Fail("INVALID_REQUEST_PAYLOAD");
            }

            if (!_keyStore.KeyExists(command.RequestId))
            {
                return GenerateActivationLinkResponse.Fail("REQUEST_ID_NOT_FOUND");
            }

            var (email, otp) = GetOtpAndEmail(await _keyStore.GetValueAsync(command.RequestId));

            // string.Equals(string) compares ordinally and is case-sensitive.
            if (!otp.Equals(command.Otp))
            {
                _logger.LogWarning("OTP did not match!!");
                return GenerateActivationLinkResponse.Fail("OTP_MISMATCH");
            }

            var user = _repository.GetItem<User>(x => x.Email == email);

            // An already active user gets the same USER_DATA_ERROR as a missing one.
            if (user == null || user.Active)
            {
                return GenerateActivationLinkResponse.Fail("USER_DATA_ERROR");
            }

            var context = _securityContextProvider.GetSecurityContext();

            var site = _tenants.GetSiteById(context.SiteId);

            if (site == null)
            {
                _logger.LogError("No registered site found with the site Id: {SiteId}", context.SiteId);
                return GenerateActivationLinkResponse.Fail("NOT_VALID_SITE");
            }

            string accountActivationUri = await GenerateActivateUri(user, site);

            await _keyStore.RemoveKeyAsync(command.RequestId);

            return GenerateActivationLinkResponse.Success(accountActivationUri);
        }

        private async Task<string> GenerateActivateUri(User user, Site site)
        {
            var activationKey = Guid.NewGuid().ToString();
            // The link has the form {AccountActivationUrl}/{activationKey}/{user.Language}, and
            // the GUID in it is the key stored below.
            var accountActivationUri = $"{site.AccountActivationUrl}/{activationKey}/{user.Language}";

            var lifetimeInMins = await _verifyUserAccountService.GetActivationUrlLifetime();

            var userString = JsonConvert.SerializeObject(user);

            // The key maps to the JSON of the whole user record and expires after the lifetime the
            // verification service returns, in minutes.
            await _keyStore.AddKeyWithExprityAsync(activationKey, userString, lifetimeInMins);
            return accountActivationUri;
        }

        /// <summary>
        /// Splits the stored "email:::otp" value on ":::" and returns the first part as the email
        /// and the second as the OTP. A value without the separator makes the second index throw.
        /// </summary>
        private static (string, string) GetOtpAndEmail(string otpAndEmail)
        {
            var otpAndEmails = otpAndEmail.Split(":::");
            return (otpAndEmails[0], otpAndEmails[1]);
        }
    }
}
