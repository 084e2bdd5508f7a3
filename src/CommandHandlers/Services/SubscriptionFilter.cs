/*
 * Holds three strings, a context, an action name and a value, with no behaviour.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services
{
    public class SubscriptionFilter
    {
        public string Context { get; set; }
        public string ActionName { get; set; }
        public string Value { get; set; }
    }
}
