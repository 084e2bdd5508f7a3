/*
 * Turns timeline events into ArcTimelineEntity objects and sends them to the "Arc.Lead.Listener"
 * queue through IServiceClient. CreateAndSendTimeline builds one entity with CreateTimelineEntity
 * and hands it to SendTimeline. SendTimeline wraps the entity in a one-element list, so the queue
 * always receives a list, the same shape that SendMultipleTimelines sends.
 */
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
   


    public class AddTimelineService
    {
        private readonly IServiceClient _serviceClient;

        public AddTimelineService(IServiceClient serviceClient)
        {
            _serviceClient = serviceClient;
        }
        public void SendMultipleTimelines(List<ArcTimelineEntity> timelines)
        {
            // The bool result of SendToQueue is not used, so this method reports nothing back to
            // its caller.
            _serviceClient.SendToQueue<bool>("Arc.Lead.Listener", timelines);
        }

        public void SendTimeline(ArcTimelineEntity timelineEntity)
        {
            _serviceClient.SendToQueue<bool>("Arc.Lead.Listener", new List<ArcTimelineEntity>() { timelineEntity });
        }
        public void CreateAndSendTimeline(string leadId, string eventName, string eventSource, string eventUrl, string eventTitle, object eventDescription, string eventTime, List<string> organizationIds)
        {
            var timelineEntity = CreateTimelineEntity(leadId, eventName, eventSource, eventUrl, eventTitle, eventDescription, eventTime, organizationIds);
            SendTimeline(timelineEntity);
        }
        public ArcTimelineEntity CreateTimelineEntity(string leadId, string eventName, string eventSource, string eventUrl, string eventTitle, object eventDescription, string eventTime, List<string> organizationIds)
        {
           // The description is serialised with Newtonsoft, so a null description becomes the text
           // "null" and a string such as hi becomes the quoted JSON string "hi".
           return new ArcTimelineEntity()
            {
                LeadId = leadId,
                EventName = eventName,
                EventSource = eventSource,
                EventUrl = eventUrl,
                EventTitle = eventTitle,
                EventDescription = JsonConvert.SerializeObject(eventDescription),
                EventTime = eventTime,
                OrganizationIds = organizationIds
            };

        }
    }
}
