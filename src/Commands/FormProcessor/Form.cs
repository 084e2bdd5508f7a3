/*
 * Empty form type. It has no members and carries no data of its own.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.FormProcessor
{
    public class Form
    {
    }
}
