/*
 * Holds a list of email addresses together with a title and a description.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class SyvaLorNewsCampaignEntity
{
    public List<string> EmailList { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
}
