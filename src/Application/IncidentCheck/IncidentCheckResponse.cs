/*
 * Shapes the incident check result as a Failing flag plus, on failure, one entry for each trace
 * found. Each entry holds the trace's item id, its stack trace as text and its message. Success
 * leaves Traces null rather than empty. The projection in Fail is deferred, so traces are
 * converted only when Traces is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MongoDB.Bson;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Definitions.MessageProcessing;

namespace Dalsalix.Blocks.Business.Signature.Services.Application.IncidentCheck;

public class IncidentCheckResponse
{
    public bool Failing { get; set; }
    public IEnumerable<IncidentTraceInfo> Traces { get; init; }

    public static IncidentCheckResponse Fail(IEnumerable<SignatureExceptionTrace> traces)
    {
        return new IncidentCheckResponse
        {
            Failing = true,
            Traces = traces.Select(x => new IncidentTraceInfo(x.ItemId, x.Stacktrace.ToString(), x.ExceptionMessage))
        };
    }

    public static IncidentCheckResponse Success()
    {
        return new IncidentCheckResponse {Failing = false};
    }
}

/// <summary>
/// The TraceId here is filled from the trace's ItemId, not from a separate trace identifier.
/// </summary>
public class IncidentTraceInfo
{
    public IncidentTraceInfo(string traceId, string stackTrace, string errorMessage)
    {
        TraceId = traceId;
        StackTrace = stackTrace;
        ErrorMessage = errorMessage;
    }

    public string TraceId { get; init; }
    public string StackTrace { get; init; }
    public string ErrorMessage { get; init; }
}
