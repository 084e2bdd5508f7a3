/*
 * Result records for one executed REST call: when it ran, the request message behind it, and an
 * outcome holding the response payload, the status code and any error message with its stack
 * trace.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;


    public class RestFunctionExecutionResponse
    {
        public DateTime ExecutedOn { get; set; }
        public IntegrationMessage Request { get; set; }
        public RestFunctionExecutionResult Result { get; set; }
    }

    public class RestFunctionExecutionResult
    {
        public object ResponsePayload { get; set; }
        public int RestServiceStatusCode { get; set; } 
        public Error Error { get; set; }
    }

    public class Error
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
