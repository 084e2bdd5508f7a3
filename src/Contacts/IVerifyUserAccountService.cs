/*
 * Sends an account verification email carrying a one-time code, and works out how long an
 * activation link stays valid. SendVerificationEmail takes the tenant from the current security
 * context, obtains an access token for it, and hands a templated payload to the email service.
 * GetActivationUrlLifetime reads a day count through GetTheSettingFromDb and converts it to
 * seconds. It falls back to fourteen days when the setting is missing, non-positive or unreadable.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts
{
    public interface IVerifyUserAccountService
    {
        Task<bool> SendVerificationEmail(string email, string language, string otp, long expiration);
        Task<int> GetActivationUrlLifetime();
    }
}

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class VerifyUserAccountService : IVerifyUserAccountService
    {
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly IEmailService _emailService;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _accessTokenProvider;

        public VerifyUserAccountService(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider,
            IEmailService emailService,
            ISecurityContextProvider securityContextProvider,
            AccessTokenProvider accessTokenProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _emailService = emailService;
            _securityContextProvider = securityContextProvider;
            _accessTokenProvider = accessTokenProvider;
        }

        public async Task<bool> SendVerificationEmail(string email, string language, string otp, long expiration)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            // The send is authorised with a token created from the current tenant id alone; no
            // user details from the context are passed.
            var xAccessToken = await _accessTokenProvider.CreateForTenantAdminAsync(securityContext.TenantId);

            // Integer division truncates the expiration, so 3599 renders as "59 minutes" and
            // anything under 60 as "0 minutes".
            var emailPayload = new EmailPayload()
            {
                To = email,
                DataContext = new Dictionary<string, string>()
                {
                    {"otpCode", otp },
                    {"otpExpiration", $"{expiration/60} minutes" }
                },
                Language = language,
                TemplateName = "AccountVerificationTemplate",

            };

            return await _emailService.SendAsync(emailPayload, xAccessToken);
        }

        public async Task<int> GetActivationUrlLifetime()
        {
            // 86400 seconds per day times 14 gives 1,209,600 seconds.
            var defauktKeyLifeSpan = 86400 * 14;
            try
            {
                var settingFromDb = await GetTheSettingFromDb();

                if (settingFromDb == null)
                {
                    return defauktKeyLifeSpan;
                }

                // The stored Value is a day count, so 3 yields 259200 seconds; a Value that cannot
                // convert to an int throws and lands in the catch below.
                var lifeSpanInSecond = 86400 * settingFromDb.GetValue("Value").ToInt32();

                // Zero or negative days fall back to the default.
                if (lifeSpanInSecond <= 0)
                {
                    return defauktKeyLifeSpan;
                }

                return lifeSpanInSecond;
            }
            catch(Exception exception)
            {
                return defauktKeyLifeSpan;
            }


        }

        /// <summary>
        /// Returns the first SecuritySettings document in the tenant's database whose Key is
        /// ActivationUrlLifetimeInDays, or null when none matches.
        /// </summary>
        public virtual async Task<BsonDocument> GetTheSettingFromDb()
        {
            var securitySettingCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<BsonDocument>("SecuritySettings");
            var filter = Builders<BsonDocument>.Filter.Eq("Key", "ActivationUrlLifetimeInDays");
            return await securitySettingCollection.Find(filter).FirstOrDefaultAsync();
        }
    }
}
