/*
 * An in-memory message bus provider: Send pushes wrappers into one shared subject, and each
 * Listen<T> subscriber receives those passing the wrapper's Where<T> check.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BraleDor.UnifiedMessageBus.Models;

namespace BraleDor.UnifiedMessageBus.ReactiveProvider
{
    public abstract class Provider 
        : IUnifiedMessageBusProvider
    {
        public Provider()
        {
            // A virtual call from the constructor runs before derived constructor bodies, so
            // overrides can't rely on their own constructor state.
            Initialize();
        }

        Subject<MessageWrapper> _transport = new Subject<MessageWrapper>();

        public Guid Id { get; set; }
        public Scope Scope { get; set; }

        protected virtual void Initialize()
        {
            Id = Guid.NewGuid();

            Scope = Scope.InterProcess;
        }

        public virtual IObservable<MessageWrapper> Listen<T>()
        {
            // Handlers run on new-thread scheduler threads rather than the sender's thread.
            return _transport
                            .Where(t => t.Where<T>())
                            .ObserveOn(System.Reactive.Concurrency.NewThreadScheduler.Default);
        }

        public virtual void Send(MessageWrapper wrapper)
        {
            // A plain Subject keeps no history, so messages sent before a Listen subscription are
            // missed.
            _transport.OnNext(wrapper);
        }
    }
}
