/*
 * Holds an item id and a language as a plain pair of strings.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class OutputFileIdSplitter
    {
        public string ItemId { get; set; }

        public string Language { get; set; }
    }
}
