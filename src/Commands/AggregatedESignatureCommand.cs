/*
 * Bundles the separate e-signature step commands (adding a document with or without an owner,
 * signatories, coordinates, rollout) with a correlation id and further executable commands; none
 * is initialized, so absent parts stay null.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AggregatedESignatureCommand
    {
        public string MessageCoRelationId { get; set; }
        public AddDocumentCommand AddDocument { get; set; }
        public AddDocumentWithOwnerCommand AddDocumentWithOwner { get; set; }
        public AddSignatoryCommand[] AddSignatories { get; set; }
        public SetSignatureCoordinatesCommand SetSignatureCoordinates { get; set; }
        public RolloutDocumentCommand RolloutDocument { get; set; }
        public AggregatedESignatureExecutableCommand[] ExecutableCommands { get; set; }
    }
}
