/*
 * Builds e-signature statistics for one organization. It looks up the organization, returns an
 * error list if none is found, and otherwise combines the organization id and its first email with
 * document statistics read from the repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.ESinature
{
    /// <summary>
    /// Created on 10-06-2025.
    /// </summary>
    public class EsignatureOrgWiseStatisticsCommandHandler : ICommandHandler<EsignatureOrgWiseStatisticsCommand, EsignatureOrgWiseStatisticsResponse>
    {
        private readonly ILogger<EsignatureOrgWiseStatisticsCommandHandler> _logger;
        private readonly IESingatureRepository _repo;

        /// <summary>
        /// Initializes a new instance of the <see cref="EsignatureOrgWiseStatisticsCommandHandler"/> class.
        /// </summary>
        public EsignatureOrgWiseStatisticsCommandHandler(
            ILogger<EsignatureOrgWiseStatisticsCommandHandler> logger,
            IESingatureRepository repo)
        {
            _logger = logger;
            _repo = repo;
        }

        public EsignatureOrgWiseStatisticsResponse Handle(EsignatureOrgWiseStatisticsCommand command)
        {
            throw new NotImplementedException();
        }
        
        public async Task<EsignatureOrgWiseStatisticsResponse> HandleAsync(EsignatureOrgWiseStatisticsCommand command)
        {
            var org = await _repo.GetOrganization(command.OrganizationId);
            
            // A missing organization yields a response with only Errors filled and no statistics
            // object.
            if (org == null)
            {
                return new EsignatureOrgWiseStatisticsResponse()
                {
                    Errors = new List<string>() { "Organization not found" }
                };
            }
                       
            var res = new EsignatureOrgWiseStatisticsResponse()
            {
                EsignatureOrgWiseStatistics = new EsignatureOrgWiseStatistics()
                {
                    Organization = new EsignatureOrgWiseStatisticsOrganization()
                    {
                        OrganizationId = command.OrganizationId,
                        Email = org.Emails != null && org.Emails.Count > 0 ? org.Emails[0]?.Email : string.Empty,
                    },
                    Documents = await _repo.GetEsignatureSatistics(command.OrganizationId)
                },
            };
            
            return res;
        }
    }
}
