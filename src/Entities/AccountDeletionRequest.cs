/*
 * Stores a MongoDB document for a request to delete a user account, recording who asked, whose
 * account it targets, the organization, a status and two timestamps.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities
{
    /// <summary>
    /// Any stored fields not declared here are dropped on read instead of failing deserialization.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class AccountDeletionRequest
    {
        [BsonId]
        public string ItemId { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime DeletionTime { get; set; }
        public string Status { get; set; }
        public string RequestedBy { get; set; }
        public string TargetUser { get; set; }
        public string OrganizationId { get; set; }
    }
}
