/*
 * Holds a user's mail address, first name and last name as strings.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class UserBasicInfo
    {
        public string Mail { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
