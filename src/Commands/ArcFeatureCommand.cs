/*
 * Selects features by a type string and an app name.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class ArcFeatureCommand
    {
        public string Type { get; set; }
        public string AppName { get; set; }
    }
}
