/*
 * Base for transports that fetch messages by polling. The constructor starts a timer that calls
 * the derived Poll on each interval and pushes every returned wrapper into a shared subject.
 * Listen exposes that subject filtered to wrappers whose type name matches T. Derived classes
 * supply Poll and Send.
 */
using BraleDor.UnifiedMessageBus.Models;
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace BraleDor.UnifiedMessageBus
{
    public abstract class PollingProvider : IUnifiedMessageBusProvider
    {
        public Scope Scope { get; protected set; }
        public Guid Id { get; set; }

        protected abstract List<MessageWrapper> Poll();
        public abstract void Send(MessageWrapper message);

        /// <summary>
        /// A plain subject keeps no history, so messages polled while nobody listens are lost.
        /// </summary>
        private Subject<MessageWrapper> _pollingSubject = new Subject<MessageWrapper>();

        public PollingProvider(Scope scope, TimeSpan pollingInterval)
        {
            Scope = scope;
            PollingInterval = pollingInterval;
            // The timer starts here and its subscription is not kept, so polling runs for the
            // provider's whole lifetime; setting PollingInterval later does not change this timer.
            Observable.Interval(PollingInterval).ObserveOn(NewThreadScheduler.Default).Subscribe(_ =>
            {
                List<MessageWrapper> messages;
                try
                {
                    messages = Poll();
                }
                catch (Exception)
                {
                    return; // a failed poll is tried again at the next interval
                }
                messages.ForEach(p => _pollingSubject.OnNext(p));
            });
        }

        public TimeSpan PollingInterval { get; set; }

        public IObservable<MessageWrapper> Listen<T>()
        {
            // Each call builds a separate filtered view, and delivery happens on new threads, so
            // handlers may run concurrently.
            return _pollingSubject
                .ObserveOn(NewThreadScheduler.Default)
                .Where(m => m.Where<T>());
        }
    }
}
