/*
 * Result pairing a string-keyed map of DynamicRole entries with the time it was created; both are
 * required.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.PersonService
{
    public class PersonSchemaResult
    {
        [Required] public Dictionary<string, DynamicRole> DynamicRoles { get; set; }
        [Required] public DateTime CreatedAt { get; set; }
    }
}
