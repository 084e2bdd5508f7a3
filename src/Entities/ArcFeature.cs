/*
 * Describes one feature of an app as a MongoDB document: app type and name, feature id and name, a
 * role, the features it depends on, a type, a default flag, a serial number and a licensing flag.
 */
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities
{
    [BsonIgnoreExtraElements]
    public class ArcFeature
    {
        [BsonId]
        public string ItemId { get; set; }
        public string AppType { get; set; }
        public string AppName { get; set; }
        public string FeatureId { get; set; }
        public string FeatureName { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// Names of other features this one depends on, held as plain strings.
        /// </summary>
        public List<string> DependedFeature { get; set; }
        public string Type { get; set; }
        public bool IsDefault { get; set; }
        public int Serial { get; set; }
        public bool IsLicensingEnable { get; set; }
    }
}
