/*
 * Reports success and returns the result content as a string.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class PerformAggregatedEsignatureCommandResponse
    {
        public bool IsSuccess { get; set; }
        public string Content { get; set; }
    }
}
