/*
 * Connects one Service Bus topic and one of its subscriptions to an observable message stream. The
 * constructor stores the connection settings and calls Initialize, which reads SubscriptionClient.
 * That lazily builds the NamespaceManager, then the topic client (creating the topic if absent),
 * then the subscription (creating it if absent). Each received message is pushed into one shared
 * subject. Listen filters that subject by the "TypeFullName" property and reads bodies through
 * GetBody, which caches them by "Id".
 */
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using BraleDor.UnifiedMessageBus.Models;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Caching;

namespace BraleDor.UnifiedMessageBus.AzureServiceProvider
{
    public abstract class TopicProvider : IUnifiedMessageBusProvider
    {
        public Guid Id { get; set; }
        public Scope Scope { get; set; }

        public string ConnectionString { get; protected set; }
        public string TopicName { get; protected set; }
        public string SubscriptionName { get; protected set; }

        private NamespaceManager _namespaceManager = null;
        public NamespaceManager NamespaceManager
        {
            get
            {
                if (_namespaceManager == null)
                {
                    _namespaceManager = NamespaceManager.CreateFromConnectionString(ConnectionString);
                }

                return _namespaceManager;
            }
        }

        private TopicClient _topicClient = null;
        public TopicClient TopicClient
        {
            get
            {
                if (_topicClient == null)
                {
                    // Reuses an existing topic or creates it, and the client is bound to the
                    // resulting topic's path.
                    var topic = NamespaceManager.TopicExists(TopicName) ? NamespaceManager.GetTopic(TopicName) : NamespaceManager.CreateTopic(TopicName);

                    _topicClient = TopicClient.CreateFromConnectionString(ConnectionString, topic.Path);
                }
                return _topicClient;
            }
        }

        private SubscriptionClient _subscriptionClient = null;
        public SubscriptionClient SubscriptionClient
        {
            get
            {
                if (_subscriptionClient == null)
                {
                    // Reading TopicClient here ensures the topic exists before its subscription is
                    // looked up or created.
                    var subscription = NamespaceManager.SubscriptionExists(TopicClient.Path, SubscriptionName) ? NamespaceManager.GetSubscription(TopicClient.Path, SubscriptionName) : NamespaceManager.CreateSubscription(TopicClient.Path, SubscriptionName);

                    // In PeekLock mode a message stays locked until the handler in Initialize
                    // calls Complete or Abandon.
                    _subscriptionClient = SubscriptionClient.CreateFromConnectionString(ConnectionString, TopicName, SubscriptionName, ReceiveMode.PeekLock);
                }
                return _subscriptionClient;
            }
        }

        /// <summary>
        /// Every Listen call subscribes to this one subject, so each received message reaches all
        /// listeners.
        /// </summary>
        private ISubject<BrokeredMessage> _recieveSubject = new Subject<BrokeredMessage>();
        private MemoryCache _bodyCache = new MemoryCache("TopicProviderCache");
        private object _syncRoot = new object();

        public TopicProvider(string connectionString, string topicName, string subscriptionName)
        {
            ConnectionString = connectionString;
            TopicName = topicName;
            SubscriptionName = subscriptionName;
            Id = Guid.NewGuid();
            Scope = Scope.External;

            // A derived override of Initialize runs before the derived constructor's body, so it
            // sees only state set here or by field initializers.
            Initialize();
        }

        protected virtual void Initialize()
        {
            SubscriptionClient.OnMessage(m =>
            {
                // Complete runs only if OnReceive returns normally. On an exception the message is
                // abandoned so it can be delivered again, and then OnReceiveError runs, which by
                // default rethrows.
                try
                {
                    OnReceive(m);
                    m.Complete();
                }
                catch (Exception ex)
                {
                    m.Abandon();
                    OnReceiveError(ex);
                }
            });
        }

        /// <summary>
        /// A message body can be read only once, so the first reader deserializes it under the lock
        /// and caches it by "Id" with a one-minute sliding expiry. Later readers of the same
        /// message, such as a second listener for the same type, see IsBodyConsumed set and take
        /// the cached value.
        /// </summary>
        protected T GetBody<T>(BrokeredMessage m)
        {
            if (!m.IsBodyConsumed)
            {
                lock (_syncRoot)
                {
                    if (!m.IsBodyConsumed)
                    {
                        T result = m.GetBody<T>();
                        _bodyCache.Add(m.Properties["Id"].ToString(), result,
                            new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(1) });
                        return result;
                    }
                }
            }

            lock (_syncRoot)
            {
                return (T)_bodyCache.Get(m.Properties["Id"].ToString());
            }
        }

        protected virtual void OnReceive(BrokeredMessage m)
        {
            // Listen observes on NewThreadScheduler, so subscriber work is queued and this returns
            // first. The message is therefore completed without waiting for listeners.
            _recieveSubject.OnNext(m);
        }
        public virtual void OnReceiveError(Exception ex)
        {
            throw ex;
        }

        /// <summary>
        /// Drops messages whose "TypeFullName" differs from typeof(T).FullName, and parses "Id" and
        /// "SenderId" as Guids.
        /// </summary>
        public virtual IObservable<MessageWrapper> Listen<T>()
        {
            return _recieveSubject
                .ObserveOn(NewThreadScheduler.Default)
                .Where(m => m.Properties["TypeFullName"].ToString() == typeof(T).FullName)
                .Select(m => new MessageWrapper(GetBody<T>(m))
                {
                    Id = Guid.Parse(m.Properties["Id"].ToString()),
                    SenderId = Guid.Parse(m.Properties["SenderId"].ToString())
                });
        }

        public virtual void Send(MessageWrapper wrapper)
        {
            try
            {
                // A null wrapper is ignored without sending anything.
                if (wrapper != null)
                {
                    var azureMessage = new BrokeredMessage(wrapper.GetBodyObject());
                    // These property names must match the ones Listen and GetBody read.
                    azureMessage.Properties["Id"] = wrapper.Id;
                    azureMessage.Properties["SenderId"] = wrapper.SenderId;
                    azureMessage.Properties["TypeFullName"] = wrapper.TypeFullName;

                    TopicClient.Send(azureMessage);
                }
            }
            catch (Exception ex)
            {
                OnSendError(ex);
            }
        }
        public virtual void OnSendError(Exception ex)
        {
            throw ex;
        }

        public virtual void DeleteSubscription()
        {
            // Closing the client first stops its message pump, and then the subscription is
            // removed from the namespace.
            if (_subscriptionClient != null)
            {
                _subscriptionClient.Close();
                NamespaceManager.DeleteSubscription(_subscriptionClient.TopicPath, _subscriptionClient.Name);
            }
        }
    }
}
