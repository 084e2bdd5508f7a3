/*
 * Holds the SearchBy enum. Its values start at 1, so default(SearchBy) matches no member.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Utilities
{
    public class UAMConstants
    {
        public enum SearchBy
        {
            Name = 1,
            Email = 2,
            NameAndEmail = 3
        }
    }
}
