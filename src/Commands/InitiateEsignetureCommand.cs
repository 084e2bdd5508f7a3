/*
 * Pairs a token with the document command that starts an e-signature.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class InitiateEsignetureCommand
{
	public string? Token { get; set; }
	public SetEsignetureDocumentCommand? SetEsignetureDocumentCommand { get; set; }
}
