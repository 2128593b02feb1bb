/*
 * Abstract base that relays bus traffic of type T into a subject. The constructor sets the scope
 * and subscribes to the bus; each message received is pushed into the relay that Listen returns.
 * Disposing completes the relay and detaches it.
 */
using BraleDor.UnifiedMessageBus.Models;
using System;
using System.Reactive.Subjects;

namespace BraleDor.UnifiedMessageBus
{
    public abstract class MessageService<T> : IMessageService, IDisposable
    {
        public Scope Scope { get; set; }

        Bus _bus = null;
        ISubject<T> _relay = null;

        /// <summary>
        /// Initialize runs before InitializeListener so the scope is set when the bus subscription
        /// is made; both are virtual and run before any derived constructor body.
        /// </summary>
        public MessageService(Bus bus, ISubject<T> relay)
        {
            _bus = bus;
            _relay = relay;
            Initialize();
            InitializeListener();
        }

        protected virtual void Initialize()
        {
            Scope = Scope.All;
        }

        protected virtual void InitializeListener()
        {
            _bus.Listen<T>(Scope).Subscribe(RelayMessage);
        }

        private void RelayMessage(T m)
        {
            // Copied to a local so that Dispose nulling the field cannot break the call between
            // the check and its use.
            var relay = _relay;
            if (relay != null)
            {
                relay.OnNext(m);
            }
        }

        public virtual IObservable<T> Listen()
        {
            return _relay;
        }

        public void Dispose()
        {
            if (_relay != null)
            {
                _relay.OnCompleted();
                _relay = null;
            }
        }
    }
}
