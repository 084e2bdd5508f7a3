// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;

public class EmailTemplate : EntityBase
{
    public string Name { get; set; }
    public string OrganizationId { get; set; }
    public string MailConfigurationId { get; set; }
    public string GeneratedBy { get; set; }
    public string TemplateSubject { get; set; }
    public string TemplateBody { get; set; }
    public string JsonContent { get; set; }
    public string ImageId { get; set; }
    public string ImageUrl { get; set; }
}
