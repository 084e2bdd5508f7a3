/*
 * Describes one asset upload: its size, public and optimization flags, optional library, context
 * and checksum, and a file name, MIME type, attribution text and URL, and URL path, each marked
 * non-empty.
 */
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    public class UploadAssetCommand
    {
        [Required, GreaterThanOrEqualZero] public long Size { get; set; }
        [Required] public bool IsPublic { get; set; }
        [Required] public bool SkipOptimization { get; set; }
        /// <summary>
        /// LibraryId, ContextId and Checksum carry no attributes and may be left null.
        /// </summary>
        public string LibraryId { get; set; }
        public string ContextId { get; set; }
        public string Checksum { get; set; }
        [Required, NotNullOrEmpty] public string Filename { get; set; }
        [Required, NotNullOrEmpty] public string MimeType { get; set; }
        [Required, NotNullOrEmpty] public string AttributionText { get; set; }
        [Required, NotNullOrEmpty] public string AttributionUrl { get; set; }
        [Required, NotNullOrEmpty] public string UrlPath { get; set; }
    }
}
