// Stand-in for the maker's entity library (DalsalixBlocks.Genesis.Framework.PDS.Entity): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;

namespace DalsalixBlocks.Genesis.Framework.PDS.Entity;

[BsonIgnoreExtraElements(Inherited = true)]
public class EntityBase
{
    [BsonId]
    public string ItemId { get; set; }
    public virtual DateTime CreateDate { get; set; }
    public string CreatedBy { get; set; }
    public DateTime LastUpdateDate { get; set; }
    public string LastUpdatedBy { get; set; }
    public string Language { get; set; }
    public string TenantId { get; set; }
    public string[] Tags { get; set; }
    public string[] IdsAllowedToRead { get; set; }
    public string[] IdsAllowedToWrite { get; set; }
    public string[] IdsAllowedToUpdate { get; set; }
    public string[] IdsAllowedToDelete { get; set; }
    public string[] RolesAllowedToRead { get; set; }
    public string[] RolesAllowedToWrite { get; set; }
    public string[] RolesAllowedToUpdate { get; set; }
    public string[] RolesAllowedToDelete { get; set; }
}

public class Connection : EntityBase
{
    public string ParentEntityID { get; set; }
    public string ParentEntityName { get; set; }
    public string ChildEntityID { get; set; }
}

public class BlocksRootEntityBase : EntityBase
{
}

public enum ActivityType
{
}
