/*
 * Marketplace company identity with only a name and an email.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class CompanyInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
