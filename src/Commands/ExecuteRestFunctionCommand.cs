/*
 * Carries a raw payload string, the function id to run, and a correlation id.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class ExecuteRestFunctionCommand
    {
       public string Payload { get; set; }
       public string FunctionId { get; set; }
       public string MessageCoRrelationId { get; set; }
    }
}
