/*
 * Checks a tenant's SignatureExceptionTraces collection for traces that were detected within the
 * last Mins minutes and are still unacknowledged. It reports a failure if any such trace exists.
 * The tenant comes from the query, or from ApiConfiguration:Tenant when the query gives null.
 * HandleAsync only wraps the synchronous Handle in a completed task.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using MongoDB.Bson;

namespace Dalsalix.Blocks.Business.Signature.Services.Application.IncidentCheck;

public class IncidentCheckQueryHandler : IQueryHandler<IncidentCheckQuery, IncidentCheckResponse>
{
    private readonly IConfiguration _configuration;
    private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContext;

    public IncidentCheckQueryHandler(IConfiguration configuration,
        IBlocksMongoDbDataContextProvider blocksMongoDbDataContext)
    {
        _configuration = configuration;
        _blocksMongoDbDataContext = blocksMongoDbDataContext;
    }

    public IncidentCheckResponse Handle(IncidentCheckQuery query)
    {
        // For example, Mins 60 at 12:00 UTC gives a window from 11:00 to about 12:00. The end is
        // read from the clock a moment later.
        var startDate = DateTime.UtcNow.Subtract(TimeSpan.FromMinutes(query. Mins));
        var endDate = DateTime.UtcNow;

        // Only null falls back to configuration, so an empty TenantId is used as it is.
        var tenantId = query.TenantId ?? _configuration["ApiConfiguration:Tenant"];
        var collection = _blocksMongoDbDataContext
            .GetTenantDataContext(tenantId)
            .GetCollection<SignatureExceptionTrace>("SignatureExceptionTraces");

        // Both ends of the window are inclusive, and acknowledged traces are left out whatever
        // their time.
        var recentTtraces = collection
            .Find(x => x.DetectionTimeUTC >= startDate && x.DetectionTimeUTC <= endDate && !x.Acknowledged)
            .ToEnumerable();

        return recentTtraces.Any()
            ? IncidentCheckResponse.Fail(recentTtraces)
            : IncidentCheckResponse.Success();
    }

    public Task<IncidentCheckResponse> HandleAsync(IncidentCheckQuery query)
    {
        return Task.FromResult(Handle(query));
    }
}
