/*
 * Passes a lead-update command to the lead domain service, which updates the lead status and
 * supplies the boolean result. There is no validation here, and the synchronous Handle throws, so
 * dispatch must go through HandleAsync.
 */
#region Using directives

using System;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Ecap.Campaign.Service.Entity.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

#endregion

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class LeadUpdateHandler:ICommandHandler<LeadUpdateCommand, bool>
    {
        private readonly LeadUpdateDomainService _leadUpdateDomainService;
        public LeadUpdateHandler(LeadUpdateDomainService leadUpdateDomainService)
        {
            _leadUpdateDomainService = leadUpdateDomainService;
        }
        #region Methods

        public bool Handle(LeadUpdateCommand command)
        {
            throw new NotImplementedException();
        }

        public async  Task<bool> HandleAsync(LeadUpdateCommand command)
        {
            // Any exception from the service propagates unchanged.
            return await _leadUpdateDomainService.UpdateTheLeadStatus(command);
        }
        #endregion
    }
}
