/*
 * Turns two-factor authentication on or off per TwoFactorEnabled, supplying TwoFactorId and
 * TwoFactorCode; the response returns Success and string Errors.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class EnableDisable2FactorForUserCommand
    {
        public string TwoFactorId { get; set; }
        public string TwoFactorCode { get; set; }
        public bool TwoFactorEnabled { get; set; }
    }

    public class EnableDisable2FactorForUserResponse
    {
        public bool Success { get; set; }
        public string[] Errors { get; set; }
    }
}
