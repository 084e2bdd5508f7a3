/*
 * Turns incoming notification events into stored per-user notifications. HandleAsync deserializes
 * the JSON payload and runs it through a validity check covering the tenant, ignored keys and
 * allowed e-signature messages. An accepted event is stored either once for the sending user or,
 * for organization-admin keys, once for every other user in the sender's organization. The
 * organization comes from the sender's roles. Each stored notification is followed by a
 * NewUnreadNotification event that carries the insert result.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Bus.Contracts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.EventHandlers
{
    public class ArcNotificationEventHandler : IEventHandler<NotificationEvent, bool>
    {
        private readonly ILogger<ArcNotificationEventHandler> _logger;
        /// <summary>
        /// Configured tenant id that every accepted event must match.
        /// </summary>
        private readonly string _tenantId;
        private readonly INotificationRepository _notificationRepository;
        private readonly EventPublisher _eventHelper;

        public ArcNotificationEventHandler(ILogger<ArcNotificationEventHandler> logger,
            IConfiguration configuration,
            INotificationRepository notificationRepository,
            EventPublisher eventHelper)
        {
            _logger = logger;
            _tenantId = configuration.GetSection("ApiConfiguration:Tenant").Value;
            _notificationRepository = notificationRepository;
            _eventHelper = eventHelper;
        }

        public bool Handle(NotificationEvent @event)
        {
            // Only the asynchronous path is implemented; calling this synchronous method throws.
            throw new NotImplementedException();
        }

        public async Task<bool> HandleAsync(NotificationEvent @event)
        {
            // A payload of the JSON literal null yields a null object, which then fails inside the
            // validity check and is rejected.
            var notification = JsonConvert.DeserializeObject<NotificationEventPayload>(@event.Payload);
            // Returns true once the event passes validation, whatever the insert results are;
            // false means the event was filtered out.
            if (IsAVaildNotification(@event, notification))
            {
                // For these keys the sender is not notified; every other user of the organization
                // gets a copy instead.
                if (Contacts.Constants.Organization_AdminSpecific_Notification_Keys.Contains(notification.ResponseKey))
                {
                    await InsertNotificationsForOrganizationAdmin(@event, notification);
                    return true;
                }

                await InsertNotification(@event, notification);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the first role containing the key and returns the text after its first underscore,
        /// up to the next one. For example, "admin_ABC_x" with key "admin_" gives "ABC", and
        /// "admin_" alone gives an empty string. When no role matches, the result is null.
        /// </summary>
        private string GetOrganizationIdFromRoles(List<string> roles, string key)
        {
            var role = roles.Find(x => x.Contains(key));


            return role?.Split('_')[1].Trim();
        }
        /// <summary>
        /// Any exception, such as a null payload or null response key, is caught and turns into a
        /// rejection.
        /// </summary>
        private bool IsAVaildNotification(NotificationEvent @event, NotificationEventPayload payload)
        {
            try
            {
                if (@event.AuthData != null)
                {
                    // The configured tenant is lowercased, but the event's tenant string is
                    // compared as is, so a match needs the event's string form to be lowercase. A
                    // missing configuration value throws here and is rejected by the catch.
                    if (@event.AuthData.TenantId.ToString().Equals(_tenantId.ToLower()))
                    {
                        if (
                            !Contacts.Constants.Ignored_Notification_Keys.Contains(payload.ResponseKey) &&
                            Contacts.Constants.Ignored_Notification_Partial_Keys.FindIndex(x => payload.ResponseKey.Contains(x)) < 0
                            )
                        {
                            // For this key, the message must additionally contain one of the
                            // allowed fragments.
                            if (payload.ResponseKey == "Dalsalix.Ecap.ESignature")
                            {
                                return Contacts.Constants.Allowed_EsigNotification_Messages.Find(x => payload.ResponseValue.Contains(x)) != null;
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task InsertNotification(NotificationEvent @event, NotificationEventPayload payload)
        {

            _logger.LogInformation((MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                    + $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(@event)}"));

            // An organization from an admin role is preferred; the user role is used only when no
            // admin role matches. The result may be null.
            var organizationId = GetOrganizationIdFromRoles(@event.AuthData.Roles, "admin_") ?? GetOrganizationIdFromRoles(@event.AuthData.Roles, "user_");

            // Each notification gets a fresh GUID id and a local-time creation stamp, and starts
            // unread.
            var notification = new ArcNotification()
            {
                ItemId = Guid.NewGuid().ToString(),
                UserId = @event.AuthData.UserId.ToString(),
                Payload = payload,
                CreatedTime = DateTime.Now,
                MarkAsRead = false,
                OrganizationId = organizationId
            };

            _logger.LogInformation((MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                    + $"- Time {DateTime.Now} - Going to adding notification for arc - {JsonConvert.SerializeObject(notification)}"));

            // The repository's success flag is forwarded to the event rather than checked here, so
            // a failed insert is still announced with Success false.
            var result = await _notificationRepository.InsertNotification(notification);

            await SendNotificationToInform(notification, result);
        }

        private async Task SendNotificationToInform(ArcNotification notification, bool result)
        {
            // Uses the recipient's user id as the correlation id and includes the insert outcome.
            var evnt = new NewUnreadNotification()
            {
                NotificationId = notification.ItemId,
                MessageCoRelationId = notification.UserId,
                Success = result
            };

            await _eventHelper.PublishFilterSpecificEventAsync<NewUnreadNotification>(evnt);
        }

        private async Task InsertNotificationsForOrganizationAdmin(NotificationEvent @event, NotificationEventPayload payload)
        {
            _logger.LogInformation((MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                    + $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(@event)}"));

            var organizationId = GetOrganizationIdFromRoles(@event.AuthData.Roles, "admin_") ?? GetOrganizationIdFromRoles(@event.AuthData.Roles, "user_");
            
            // User ids for the resolved organization; the sender is filtered out below.
            var userIds = await _notificationRepository.GetUserIds(organizationId);

            // Inserts and publishes run one after another, so an exception stops the remaining
            // recipients.
            foreach (var item in userIds)
            {
                // Compares by string form, which skips the sender's own id.
                if(item != @event.AuthData.UserId.ToString())
                {
                    var notification = new ArcNotification()
                    {
                        ItemId = Guid.NewGuid().ToString(),
                        UserId = item,
                        Payload = payload,
                        CreatedTime = DateTime.Now,
                        MarkAsRead = false,
                        OrganizationId = organizationId
                    };

                    _logger.LogInformation((MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                                            + $"- Time {DateTime.Now} - Going to adding notification for arc - {JsonConvert.SerializeObject(notification)}"));

                    var result = await _notificationRepository.InsertNotification(notification);

                    await SendNotificationToInform(notification, result);
                }
            }
        }
    }
}
