/*
 * Declares an empty response type that has no members.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Responses
{
    public class PersonLead
    {
    }
}
