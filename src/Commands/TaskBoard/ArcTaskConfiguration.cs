/*
 * Organization-level task settings read from MongoDB: a required OrganizationId, a list of
 * ArcTaskConfig entries, and string settings for a sign-in URI template, a URL shortener and link
 * expiry.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using Dalsalix.Blocks.Business.Signature.Services.Validations;
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    /// <summary>
    /// Lets stored documents hold fields this class lacks without deserialization failing.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ArcTaskConfiguration
    {
        [Required] public string OrganizationId { get; set; }
        public List<ArcTaskConfig> Configurations { get; set; }
        public string ClickOnceSignInUriTemplate { get; set; }
        public string UrlShortnerServiceUriWithVersion { get; set; }
        /// <summary>
        /// Kept as a string, so any reader must parse it into hours itself.
        /// </summary>
        public string LogInLinkExpirationTimeInHours { get; set; }
    }
}
