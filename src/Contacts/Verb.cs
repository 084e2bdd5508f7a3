/*
 * HTTP verbs with explicit values: Get is 1 and Post is 2.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public enum Verb
{
    Get = 1,
    Post = 2
}
