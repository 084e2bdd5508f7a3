/*
 * Groups a list of Form objects under a string Id; both the Id and the list are marked Required.
 */
using MongoDB.Bson;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.FormProcessor
{
    public class FormGroup
    {
        [Required] public string Id { get; set; }
        [Required] public List<Form> Forms { get; set; }
    }
}
