/*
 * Stored log entry for an external signup that extends EntityBase. It keeps the whole
 * ExternalSignupCommand alongside the email, user id, purchase flag and package detail ids.
 */
using MongoDB.Bson.Serialization.Attributes;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class ExternalSignupLog : DalsalixBlocks.Genesis.Framework.PDS.Entity.EntityBase
{
    public ExternalSignupCommand RequestCommand { get; set; }
    public string Email { get; set; }
    public string UserId { get; set; }
    public bool IsPurchased { get; set; }
    public List<string> PackageDetailIds { get; set; }
}
