/*
 * Returns a single person id after setting signatories.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SetSignatoriesRespose
    {
        public string PersonId
        {get;set;}
    }
}
