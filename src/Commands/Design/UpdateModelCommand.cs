/*
 * Request carrying ArtboardModel entries for the model with this Id, stamped with who changed it
 * and when.
 */
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;
using System.Collections.Generic;
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    public class UpdateModelCommand
    {
        /// <summary>
        /// Has no validation attribute, so it may arrive null; only ChangedBy and ChangedOn are
        /// checked.
        /// </summary>
        public string Id { get; set; }
        public List<ArtboardModel> Artboards { get; set; }
        [Required, NotNullOrEmpty] public string ChangedBy { get; set; }
        [Required] public DateTime ChangedOn { get; set; }
    }
}
