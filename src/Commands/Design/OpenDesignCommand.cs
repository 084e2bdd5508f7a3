/*
 * Request naming a required DesignId to open, with an optional, unvalidated string-to-string
 * Keywords map.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    public class OpenDesignCommand
    {
        [Required] public string DesignId { get; set; }
        public Dictionary<string,string> Keywords { get; set; }
    }
}
