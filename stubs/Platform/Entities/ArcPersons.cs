// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.Persons;

public class SchemaConfiguration : EntityBase
{
}
