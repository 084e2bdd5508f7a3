/*
 * Starts email verification with a one-time code. It generates a six-digit code with the
 * cryptographic random generator and asks the verification service to email it with a 300-second
 * expiry. If the send succeeds, it stores "email:::code" in the key store under a new GUID request
 * id with the same expiry. The request id and expiry are returned, so a later step can look up the
 * stored value by id and compare it with what the user enters. Nothing is stored when the email is
 * empty or the send fails.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Integration.Commands;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class VerifyUserAccountCommandHandler : ICommandHandler<VerifyUserAccountCommand, CommandResponse>
    {
        private readonly ILogger<VerifyUserAccountCommandHandler> _logger;
        private readonly IVerifyUserAccountService _verifyUserAccountService;
        private readonly IKeyStore _keyStore;

        public VerifyUserAccountCommandHandler(ILogger<VerifyUserAccountCommandHandler> logger, IVerifyUserAccountService verifyUserAccountService, IKeyStore keyStore)
        {
            _logger = logger;
            _keyStore = keyStore;
            _verifyUserAccountService = verifyUserAccountService;
        }

        public CommandResponse Handle(VerifyUserAccountCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(VerifyUserAccountCommand command)
        {
            // A null command throws here rather than returning Fail; an empty email returns Fail
            // before any code is generated or logged.
            if (string.IsNullOrEmpty(command.Email)) return VerifyUserAccountResponse.Fail;//will return when no email
            var requestId = Guid.NewGuid().ToString();//Guid to handle multiple request various in time

            _logger.LogInformation("Processing request with Id = {RequestId}", requestId);

            // The code is a string, so leading zeros are kept, e.g. "004217" stays six characters.
            var otpCode = GenerateRandomOtp(6);//Code is valid for 5 minutes , 6 digit random number generator
            _logger.LogInformation("Generated otp for request {RequestId}", requestId);

            var expiryInSeconds = (long)TimeSpan.FromMinutes(5).TotalSeconds;//Code valid for 5 minutes or 300 seconds
            var isCommandSaved = await _verifyUserAccountService.SendVerificationEmail(command.Email, command.Language, otpCode, expiryInSeconds);
            _logger.LogInformation("Otp request sent to the user {UserEmail} = {SentStatus}", command.Email, isCommandSaved);

            // The key is written only after a successful send, so a failed send leaves nothing in
            // the key store.
            if (!isCommandSaved) return VerifyUserAccountResponse.Fail;//will return when emailsender script is not working

            var value = command.Email + ":::" + otpCode;//for sending value in keystore to get and verify
            // Uses the same expiry as the email, so the stored entry and the code shown to the
            // user expire together.
            _keyStore.AddKeyWithExprity(requestId, value, expiryInSeconds);

            // Status is always true here, because a false send has already returned Fail.
            var response = new VerifyUserAccountResponse
            {
                RequestId = requestId,
                ExpiryInSeconds = expiryInSeconds,
                Status = isCommandSaved
            };

            return response;
        }

        /// <summary>
        /// Each of the length positions is drawn independently and uniformly from 0 to 9, since
        /// GetInt32(10) returns a value in [0, 10); a length of zero or less gives an empty string.
        /// </summary>
        public static string GenerateRandomOtp(int length)//to make the 6 digit code
        {
            char[] _char = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            var stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < length; i++)
            {
                var randnumb = RandomNumberGenerator.GetInt32(_char.Length);
                stringBuilder.Append(_char[randnumb]);
            }
            return stringBuilder.ToString();
        }
    }
}
