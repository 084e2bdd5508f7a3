using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public interface IVerifyUserAccountService
{
    /// <summary>
    /// Expiration is passed as a long value.
    /// </summary>
    Task<bool> SendVerificationEmail(string email, string language, string otp, long expiration);
    Task<int> GetActivationUrlLifetime();
}
