/*
 * Takes a link id; the response gives a Sized flag and info text.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SizePasswordCommand
    {
        public string LinkId { get; set; }
    }

    public class SizePasswordResponse
    {
        public bool Sized { get; set; }
        public string Info { get; set; }
    }
}
