/*
 * Updates the status of one meeting record and then notifies the record's creator through the
 * notifier service. HandleAsync uses the caller's security context only for log lines. It loads
 * the MeetingDetail whose ItemId matches the command. When that record exists and the command
 * carries a status, it writes the status with a UTC timestamp and calls SendNotification with the
 * record's CreatedBy. A missing record or a null status ends in an info log, with no write and no
 * notification. Any exception is logged with meeting, user and tenant ids and rethrown; in every
 * other case an empty CommandResponse is returned.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class ActivityConsentUpdateCommandHandler : ICommandHandler<ActivityConsentUpdateCommand, CommandResponse>
    {
        private readonly IRepository _repository;
        private readonly INotifierService _notifierService;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<ActivityConsentUpdateCommandHandler> _log;

        public ActivityConsentUpdateCommandHandler(IRepository repository, INotifierService notifierService, ISecurityContextProvider securityContextProvider, ILogger<ActivityConsentUpdateCommandHandler> log)
        {
            _log = log;
            _repository = repository;
            _notifierService = notifierService;           
            _securityContextProvider = securityContextProvider;
        }

        public async Task<CommandResponse> HandleAsync(ActivityConsentUpdateCommand command)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            _log.LogInformation($"Received ActivityConsentUpdateCommand for MeetingDetail Id: {command.MeetingDetailId} UserId: {securityContext.UserId} TenantId: {securityContext.TenantId}");
            try
            {
                var snMeetingDetail = _repository.GetItem<MeetingDetail>(snm => snm.ItemId == command.MeetingDetailId);
                if (snMeetingDetail != null)
                {
                    if (command.MeetingStatus != null)
                    {
                        snMeetingDetail.MeetingStatus = command.MeetingStatus;
                        snMeetingDetail.LastUpdateDate = DateTime.UtcNow;
                        // Only the keys in this map go to UpdateAsync, so the write sets
                        // MeetingStatus and LastUpdateDate and no other stored field. The entity
                        // properties set above serve only to supply these two values.
                        Dictionary<string, object> setPair = new Dictionary<string, object>()
                        {
                            {"MeetingStatus", snMeetingDetail.MeetingStatus },
                            {"LastUpdateDate", snMeetingDetail.LastUpdateDate }
                        };
                        await _repository.UpdateAsync<MeetingDetail>(snm => snm.ItemId.Equals(command.MeetingDetailId), setPair);
                        // The update is awaited before this call. If the notification then throws,
                        // for example Guid.Parse on a CreatedBy that is not a GUID, the new status
                        // is already stored when the catch below logs and rethrows.
                        await SendNotification(snMeetingDetail.CreatedBy);
                    }
                    else
                    {
                        _log.LogInformation($"command.MeetingStatus null or empty for SnMeetingDetail Id:{command.MeetingDetailId}. UserId: {securityContext.UserId} TenantId: {securityContext.TenantId}");
                    }
                }
                else
                {
                    _log.LogInformation($"There is no SnMeetingDetail With SnMeetingDetail Id:{command.MeetingDetailId}. UserId: {securityContext.UserId} TenantId: {securityContext.TenantId}");
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex,$"Error occurred in Activity Consent Update for meetingId:{command.MeetingDetailId}. UserId: {securityContext.UserId} TenantId: {securityContext.TenantId}");
                throw;
            }
            return new CommandResponse();
        }

        /// <summary>
        /// Builds a user-specific notification for the given user id, with a fixed template ref and
        /// empty data. Guid.Parse throws FormatException when the id is not in GUID form. A
        /// non-success response is only logged as an error, so HandleAsync still completes
        /// normally.
        /// </summary>
        public async Task SendNotification(string creatorUserId)
        {
            var notificationBody = new
            {
                ReceiverId = Guid.Parse(creatorUserId),
                MessageTemplateRef = "activityconsentupdate",
                ReceiverType = NotificationReceiverTypes.UserSpecificReceiverType,
                Data = ""
            };

            var response = await _notifierService.NotifyAsync(notificationBody);
            if (response.IsSuccessStatusCode)
            {
                _log.LogInformation("Send activityconsentupdate notification to RequestedByUserId: " + creatorUserId);
            }
            else
            {
                _log.LogError("Failed to sent activityconsentupdate notification to RequestedByUserId: " + creatorUserId + ". Respose:" + response.ToJsonString());
            }
        }

        /// <summary>
        /// The synchronous path always throws; callers must use HandleAsync.
        /// </summary>
        public CommandResponse Handle(ActivityConsentUpdateCommand command) => throw new NotSupportedException();
    }
}
