/*
 * Transport contract the bus fans out to: an id and scope per provider, plus sending wrappers and
 * streaming received ones.
 */
using BraleDor.UnifiedMessageBus.Models;
using System;

namespace BraleDor.UnifiedMessageBus
{
    public interface IUnifiedMessageBusProvider
    {
        Guid Id { get; }
        Scope Scope { get; }

        IObservable<MessageWrapper> Listen<T>();
        void Send(MessageWrapper wrapper);
    }
}
