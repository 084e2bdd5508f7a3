/*
 * Wraps an entity share command with the language for the resulting email.
 */
using Dalsalix.Arc.Entities.ArcShareService;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SendShareEntityEmailCommand
    {
        public EntityShareCommand EntityShareCommand { get; set; }
        public string Language { get; set; }
    }
}
