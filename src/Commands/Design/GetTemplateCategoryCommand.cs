using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;
using System.Linq;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    /// <summary>
    /// Represents parameters needed to get template category from database.
    /// </summary>
    public class GetTemplateCategoryCommand
    {
        /// <summary>
        /// Gets and sets value for category partition.
        /// </summary>
        [Required, NotNullOrEmpty] public string CategoryPartition { get; set; }

        /// <summary>
        /// Gets and sets value for category slug.
        /// </summary>
        [Required, NotNullOrEmpty] public string CategorySlug { get; set; }
    }
}
