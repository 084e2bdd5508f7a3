/*
 * Exchanges a RequestId and Otp for an activation link. Fail sets Status false and Error; Success
 * sets Status true and puts its argument into ActivationLink. Each factory leaves the other's
 * field null, so callers check Status before reading either.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class GenerateActivationLinkCommand
    {
        public string RequestId { get; set; }
        public string Otp { get; set; }
    }


    public class GenerateActivationLinkResponse
    {

        public string ActivationLink { get; set; }
        public string Error { get; set; }
        public bool Status { get; set; }
        public static GenerateActivationLinkResponse Fail(string msg)
        {
            return new GenerateActivationLinkResponse
            {
                Status = false,
                Error = msg,
            };
        }
        public static GenerateActivationLinkResponse Success(string msg)
        {
            return new GenerateActivationLinkResponse
            {
                Status = true,
                ActivationLink = msg
            };
        }
    }
}
