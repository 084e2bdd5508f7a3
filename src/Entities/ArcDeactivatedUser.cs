/*
 * Records a deactivated user with ids, email, tags, roles, creation date, profile details, a flag
 * and organization data. The class has no BsonIgnoreExtraElements attribute, so under the driver's
 * default settings a stored document carrying fields not declared here fails to deserialize.
 */
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities
{
    public class ArcDeactivatedUser
    {
        [BsonId]
        public string ItemId { get; set; }
        public DateTime CreateDate { get; set; }
        public string[] Tags { get; set; }
        public string[] Roles { get; set; }
        public string UserId { get; set; }
        public string OrganizationId { get; set; }
        public string Email { get; set; }
        public DeactivatedAdditionalInfo AdditionalInfo { get; set; }
        public DeactivatedUserFlag Flag { get; set; }
        public OrganizationList Organization { get; set; }
    }

    /// <summary>
    /// Profile details nested under AdditionalInfo; they repeat Tags and CreateDate independently
    /// of the user-level fields.
    /// </summary>
    public class DeactivatedAdditionalInfo
    {
        public string Language { get; set; }
        public string Salutation { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string[] Tags { get; set; }
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime CreateDate { get; set; }
        public string Sex { get; set; }
    }
}
