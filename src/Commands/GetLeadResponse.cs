using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// A lead as listed by the lead search, projected from the stored lead; other stored fields are
    /// ignored.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GetLeadResponse
    {
        [BsonId]
        public string ItemId { get; set; }
        public string MirrorFirstName { get; set; }
        public bool IsShareAble { get; set; }
        public string[] IdsAllowedToUpdate { get; set; }
        public string[] RolesAllowedToUpdate { get; set; }
        public List<string> BlacklistedBy { get; set; } = new List<string>();
    }
}
