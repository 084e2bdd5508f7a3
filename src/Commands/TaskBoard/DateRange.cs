/*
 * Date range given as two required strings, which validation parses and compares so that the start
 * does not come after the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class DateRange : IValidatableObject
    {
        [Required, NotNullOrEmpty] public string StartDate { get; set; }
        [Required, NotNullOrEmpty] public string EndDate { get; set; }

        /// <summary>
        /// Runs after the attribute checks inside Validator; an error is added only when Compare is
        /// positive, so equal start and end pass.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // A blank value is left to the Required and NotNullOrEmpty attributes, and this check
            // avoids parsing it.
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate)) yield break;

            // Convert.ToDateTime uses the current culture and throws FormatException for text it
            // cannot parse, instead of producing a validation result.
            if (DateTime.Compare(Convert.ToDateTime(StartDate), Convert.ToDateTime(EndDate)) > 0)
                yield return new ValidationResult("End date can not be lesser than start date");
        }
    }
}
