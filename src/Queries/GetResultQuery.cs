/*
 * Query holding the correlation id whose stored result string is fetched.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Queries
{
    public class GetResultQuery
    {
        public string MessageCoRrelationId { get; set; }
    }
}
