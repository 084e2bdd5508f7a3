/*
 * Files holds inline file data with an order; FileToBeSigned refers to a stored item and derives
 * its type from its name.
 */
using System.IO;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class Files
    {
        public int Order { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class FileToBeSigned
    {
        public int Order { get; set; }
        public string ItemId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Lowercased extension with its dot, e.g. "Contract.PDF" gives ".pdf"; a blank name or one
        /// without an extension gives an empty string.
        /// </summary>
        public string FileType
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    return Path.GetExtension(Name).ToLower();
                }
                return string.Empty;
            }
        }
        public long FileSize { get; set; }

    }
}
