/*
 * Describes a full e-signature request in one object: document, owner, signature class, files,
 * signatories with coordinates, ordering flag and rollout template name.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
  public class PerformAggregatedEsignatureCommand
  {
      public string DocumentId { get; set; }
      public string Title { get; set; }
      public DocumentOwnerPerson DocumentOwner { get; set; }
      public SignatureClass SignatureClass { get; set; }
      /// <summary>
      /// Resolves to this namespace's FileToBeSigned, not the ArcEsignature one used by
      /// AddDocumentCommand.
      /// </summary>
      public IEnumerable<FileToBeSigned> FilesToBeSigned { get; set; }
      public IEnumerable<SignatoryWithCoordinate> SignatoryWithCoordinates { get; set; }
      public bool SequentialSignatureEnabled { get; set; }
      public string RolloutDocumentTemplateName { get; set; }
  }
}
