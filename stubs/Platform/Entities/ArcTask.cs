// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;

public class ArcTask : EntityBase
{
    public string OrganizationId { get; set; }
    public string ListId { get; set; }
    public string Title { get; set; }
    public DateTime? EndDate { get; set; }
    public string[] Assignees { get; set; }
    public string[] EmailSentAssignees { get; set; }
}

public class ArcTaskConfig : EntityBase
{
    public List<string> Members { get; set; }
    public List<ArcTaskList> BoardList { get; set; }
}

[BsonIgnoreExtraElements]
public class ArcTaskList
{
    public string ItemId { get; set; }
    public string Name { get; set; }
    public int Serial { get; set; }
    public DateTime LastUpdateDate { get; set; }
}
