/*
 * Describes a document to add for e-signature with its files, title, signature class and
 * sequential-signing flag; the subclass adds an owner person id.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using System.Collections.Generic;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AddDocumentCommand
    {
        public string DocumentId { get; set; }
        public string Title { get; set; }
        public bool SequentialSignatureEnabled { get; set; }
        public SignatureClass SignatureClass { get; set; }
        /// <summary>
        /// Fully qualified because this namespace declares its own FileToBeSigned, which an
        /// unqualified name would pick over the using directive.
        /// </summary>
        public IEnumerable<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature.FileToBeSigned> FilesToBeSigned { get; set; }
        public string BulkSignatureDocumentId { get; set; }
    }

    public class AddDocumentWithOwnerCommand :AddDocumentCommand
    {
        public string OwnerPersonId { get; set; }
    }
}
