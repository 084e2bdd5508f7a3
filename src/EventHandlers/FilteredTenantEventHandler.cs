/*
 * Base class for event handlers that should run only for allowed tenants. HandleAsync first checks
 * the event's upper-cased tenant id against an allow list. Subclasses put their work in
 * HandleEventAsync, which is reached only when that check passes.
 */
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using DalsalixBlocks.Genesis.Framework.Bus.Contracts;
using DalsalixBlocks.Genesis.Framework.Bus.Contracts.Event;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.EventHandlers
{
    public abstract class FilteredTenantEventHandler<TEvent, TResponse> : IEventHandler<TEvent, TResponse> where TEvent : BlocksEvent
    {
        public abstract Task<TResponse> HandleEventAsync(TEvent @event);

        public TResponse Handle(TEvent @event)
        {
            // Only the asynchronous path is supported; this method throws.
            throw new NotImplementedException();
        }

        public Task<TResponse> HandleAsync(TEvent @event)
        {
            if (!Filter(@event))
            {
                // A filtered event returns the response type's default, which is false for a bool
                // response, so callers cannot tell it apart from a failure.
                return Task.FromResult(default(TResponse));
            }

            return HandleEventAsync(@event);
        }

        public bool Filter(TEvent @event)
        {
            // The tenant id is upper-cased before lookup, so the allow list must hold upper-case
            // entries.
            if (!Contacts.Constants.Allowed_Tenants_Event.Contains(@event.TenantId.ToString().ToUpperInvariant()))
                return false;

            return true;
        }
    }
}
