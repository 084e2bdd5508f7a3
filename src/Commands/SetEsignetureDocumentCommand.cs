/*
 * Sends signatories, a title and inline files for an e-signature document; the response gives
 * success, an error text and a URL.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SetEsignetureDocumentCommand
    {
        public List<Signetory> SignatoryDetails { get; set; }
        public string DocumentTitle { get; set; }
        public List<Files> Files { get; set; }
    }

    public class SetEsignetureDocumentResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Url { get; set; }
    }
}
