/*
 * Connects a local-machine message bus over loopback TCP. One subscriber is opened per port in an
 * inclusive range, and each feeds one shared subject. One publisher binds to the first port in the
 * range that accepts it. Listen filters the shared stream by type, and Send publishes wrapped
 * messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NetMQ.ReactiveExtensions;
using BraleDor.UnifiedMessageBus.Models;
using Newtonsoft.Json;

namespace BraleDor.UnifiedMessageBus.ZeroMQProvider
{
	[Export(typeof(IUnifiedMessageBusProvider))]
	public abstract class LocalMachineProvider : IUnifiedMessageBusProvider, IDisposable
	{
        private Subject<MessageWrapper> _constantSubscription = new Subject<MessageWrapper>();

	    /// <summary>
	    /// The port bounds are set before Initialize, which reads them. Initialize is virtual, so
	    /// an override runs before any derived constructor body.
	    /// </summary>
	    public LocalMachineProvider()
		{
		    PublishPortMin = 50578;
		    PublishPortMax = 50588;

            Initialize();

		    Scope = Scope.Local;
		}

	    public Guid Id { get; set; }
	    public Scope Scope { get; set; }
        public int Port { get; set; }
        public int PublishPortMin { get; set; }
        public int PublishPortMax { get; set; }

        public PublisherNetMq<ZeroMQWrapper> Publisher { get; set; }
        public List<SubscriberNetMq<ZeroMQWrapper>> Subscribers { get; set; }


	    protected virtual void Initialize()
	    {
	        var subscribers = new ConcurrentBag<SubscriberNetMq<ZeroMQWrapper>>();

            // The upper bound here is exclusive, so the +1 covers the full inclusive range: 50578
            // to 50588 gives 11 subscribers. The loop bodies run concurrently, hence the
            // ConcurrentBag.
            Parallel.For(PublishPortMin, PublishPortMax + 1, i =>
            {
                var subscriber = new SubscriberNetMq<ZeroMQWrapper>(string.Format("tcp://127.0.0.1:{0}", i));
                subscriber.Select(w => new MessageWrapper(w.Body) {Id = w.Id, SenderId = w.SenderId, TypeFullName = w.TypeFullName}).Subscribe(w => _constantSubscription.OnNext(w));
                subscribers.Add(subscriber);
            });

            Subscribers = subscribers.ToList();

            // A constructor that throws moves the loop to the next port. The first one that
            // succeeds breaks out, and Port records which port was bound.
            for (var i = PublishPortMin; i <= PublishPortMax; i++)
            {
                try
                {
                    Publisher = new PublisherNetMq<ZeroMQWrapper>(string.Format("tcp://127.0.0.1:{0}", i));
                    Port = i;
                }
                catch
                {
                    continue;
                }
                break;
            }

            if (Publisher == null) throw new InvalidOperationException("Could not initialize a publisher!");
        }

	    public IObservable<MessageWrapper> Listen<T>()
	    {
	        return _constantSubscription.Where(w => w.Where<T>()).Select(w =>
	        {
	            // Bodies arrive as JSON strings. The wrapper is changed in place, so a body that
	            // is already an object passes through unchanged.
	            if (w.Body is string)
	            {
                    var json = w.Body.ToString();
                    w.Body = JsonConvert.DeserializeObject<T>(json);
	            }
	            return w;
	        });
	    }

	    public void Send(MessageWrapper wrapper)
	    {
            Publisher.OnNext(new ZeroMQWrapper(wrapper));
	    }

	    public virtual void Dispose()
	    {
        }
	}
}
