/*
 * A stored REST function: an IntegrationMessage kept in MongoDB with its own document id and the
 * roles allowed to execute it, which can be turned back into a plain IntegrationMessage.
 */
using MongoDB.Bson.Serialization.Attributes;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.RestIntegration
{
    /// <summary>
    /// Stored fields with no matching property are skipped on read instead of failing
    /// deserialization.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class RestFunction : IntegrationMessage
    {
        /// <summary>
        /// Hides the base ItemId so that this property maps to the MongoDB _id.
        /// </summary>
        [BsonId]
        public new string ItemId { get; set; }
        public string[] RolesAllowedToExecute { get; set; }
        /// <summary>
        /// Builds a new base IntegrationMessage from the listed fields; ItemId and
        /// RolesAllowedToExecute are not carried over.
        /// </summary>
        public IntegrationMessage ToIntegrationMessage()
        {
            return new Contacts.IntegrationMessage
            {
                AllowInvalidServerCertificate = this.AllowInvalidServerCertificate,
                CallBackQueueName = this.CallBackQueueName,
                CallbackUri = this.CallbackUri,
                ContentType = this.ContentType,
                DelayInMillisecondsBetweenRetries = this.DelayInMillisecondsBetweenRetries,
                DontRetryIfStatusCode = this.DontRetryIfStatusCode,
                ExpectedStatusCode = this.ExpectedStatusCode,
                HttpHeders = this.HttpHeders,
                HttpMethod = this.HttpMethod,
                MaxRetry = this.MaxRetry,
                MessageCoRrelationId = this.MessageCoRrelationId,
                MessageId = this.MessageId,
                Payload = this.Payload,
                RequestUri = this.RequestUri,
                StateData = this.StateData,
                CallBackThroughPushNotification = this.CallBackThroughPushNotification
            };
        }
    }
}
