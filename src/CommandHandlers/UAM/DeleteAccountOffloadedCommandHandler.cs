/*
 * Runs the scheduled half of account deletion when the scheduler delivers a
 * DeleteAccountOffloadedCommand. It proceeds only if the deletion request with the given id is
 * still in Requested status and its DeletionTime has passed; otherwise it logs and returns false.
 * It then marks the user's requested deletions Completed and sends a
 * DeleteUserAccountPermanentlyCommand to the Ecap.Uam.Listener queue. Last, it removes the user's
 * Arc lead data for the request's organization.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using PrimaryEntities = DalsalixBlocks.Entities.Series.Two.PrimaryEntities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class DeleteAccountOffloadedCommandHandler : ICommandHandler<DeleteAccountOffloadedCommand, bool>
    {
        private readonly ILogger<DeleteAccountCommandHandler> _logger;
        private readonly IRepository _repository;
        private readonly IServiceClient _serviceClient;

        public DeleteAccountOffloadedCommandHandler(
            ILogger<DeleteAccountCommandHandler> logger,
            IRepository repository,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _repository = repository;
            _serviceClient = serviceClient;
        }

        public bool Handle(DeleteAccountOffloadedCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<bool> HandleAsync(DeleteAccountOffloadedCommand command)
        {
            _logger.LogInformation("DeleteAccountOffloadedCommandHandler... HandleAsync... entered");

            // check if deletion request is valid and accepted by feature settings
            var deletionRequest = await _repository.GetItemAsync<AccountDeletionRequest>(x =>
                x.ItemId == command.DeletionRequestId && x.Status == DeletionStatus.Requested.ToString());

            // check if deletion request exists
            if (deletionRequest == null)
            {
                _logger.LogError("No deletion request active for the User={UserId}", command.UserId);

                return false;
            }

            // check if current time is greater than deletion time
            if (DateTime.UtcNow < deletionRequest.DeletionTime)
            {
                // The schedule fires two minutes after DeletionTime, so a normal run passes this
                // check. An earlier trigger returns false and changes nothing.
                _logger.LogError("Not ready for deletion");

                return false;
            }


            var deleteAccountCommand = new DeleteUserAccountPermanentlyCommand()
            {
                UserId = command.UserId,
                Remark = "User deletion approved"
            };

            // The user's Email is needed for the lead cleanup at the end. The status update that
            // follows matches by TargetUser and Requested status, not by this request's id, so
            // every pending request for the user is completed together.
            var user = await _repository.GetItemAsync<PrimaryEntities.Security.User>(x => x.ItemId == command.UserId);

            // update status in deletion request
            await _repository.UpdateAsync<AccountDeletionRequest>(x =>
                    x.TargetUser == command.UserId && x.Status == DeletionStatus.Requested.ToString(),
                new Dictionary<string, object> { { "Status", DeletionStatus.Completed.ToString() } });


            // notify Uam
            _serviceClient.SendToQueue<bool>("Ecap.Uam.Listener", deleteAccountCommand);

            //Delead arc lead and time line data
            await DeleadArcLeadData(user.Email, deletionRequest);
            _logger.LogInformation("DeleteAccountOffloadedCommandHandler... HandleAsync... finished");

            return true;

        }

        /// <summary>
        /// Deletes the ArcLead that matches the user's email within the request's organization,
        /// then the ArcLeadAndTimeLine with the same ItemId, then every ArcLeadTimeLine whose
        /// LeadId points at it. Any exception from the lookup or from a delete is caught and logged
        /// at information level. The remaining deletes are then skipped, and HandleAsync still
        /// returns true.
        /// </summary>
        public async Task DeleadArcLeadData(string email, AccountDeletionRequest deletionRequest)
        {
            try
            {
                var lead = await _repository.GetItemAsync<PrimaryEntities.Arc.ArcLead>(x =>
                    x.Email == email && x.OrganizationId == deletionRequest.OrganizationId);

                await _repository.DeleteAsync<PrimaryEntities.Arc.ArcLead>(x => x.ItemId == lead.ItemId);
                await _repository.DeleteAsync<PrimaryEntities.Arc.ArcLeadAndTimeLine>(x => x.ItemId == lead.ItemId);
                await _repository.DeleteAsync<PrimaryEntities.Arc.ArcLeadTimeLine>(x => x.LeadId == lead.ItemId);
            }
            catch (Exception e)
            {
                _logger.LogInformation("An error has occured {Error}", e.Message);
            }
        }
    }
}
