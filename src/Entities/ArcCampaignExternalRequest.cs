/*
 * Stores a MongoDB document for an external campaign request: the organization, a list of audience
 * segments, campaign type and action, name, schedule date with its time zone, a template URL, a
 * source and a sent flag.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities
{
    [BsonIgnoreExtraElements]
    public class ArcCampaignExternalRequest
    {
        /// <summary>
        /// Maps ItemId to the document's _id key.
        /// </summary>
        [BsonId]
        public string ItemId { get; set; }
        public string OrganizationId { get; set; }
        public bool IsGraphQLQueryBySegmentWise { get; set; }
        public List<ArcCampaignSegment> Segments { get; set; }
        public string Type { get; set; }
        public string CampaignActionType { get; set; }
        public string Name { get; set; }
        public DateTime ScheduleDate { get; set; }
        public string TimeZone { get; set; }
        public string GetEmailTemplateUrl { get; set; }   
        public string Source { get; set; }
        public bool IsCampaignSend { get; set; }
    }
}
