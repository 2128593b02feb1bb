// Stand-in for the Azure Service Bus client library (WindowsAzure.ServiceBus), which no registry here
// serves, and for the Service Bus namespace it talks to: topics and subscriptions held in this process.
// Only the members that TopicProvider calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;

namespace Microsoft.ServiceBus
{
    public class NamespaceManager
    {
        // namespace endpoint -> topic path -> subscription name -> subscription
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, Subscription>>> Namespaces =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, Subscription>>>();

        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Subscription>> _topics;

        private NamespaceManager(string connectionString)
        {
            // A namespace is named by its endpoint, the connection string's first part.
            _topics = Namespaces.GetOrAdd(connectionString.Split(';')[0], _ => new ConcurrentDictionary<string, ConcurrentDictionary<string, Subscription>>());
        }

        internal static ConcurrentDictionary<string, Subscription> Topic(string connectionString, string path)
        {
            return new NamespaceManager(connectionString)._topics[path];
        }

        public static NamespaceManager CreateFromConnectionString(string connectionString)
        {
            return new NamespaceManager(connectionString);
        }

        public bool TopicExists(string path)
        {
            return _topics.ContainsKey(path);
        }

        public TopicDescription GetTopic(string path)
        {
            // A missing topic gives ArgumentException here, where the real library throws
            // MessagingEntityNotFoundException.
            if (!TopicExists(path)) throw new ArgumentException(path + " does not exist.");
            return new TopicDescription { Path = path };
        }

        public TopicDescription CreateTopic(string path)
        {
            // Creating a topic that already exists silently keeps the old one here; the real
            // library throws MessagingEntityAlreadyExistsException.
            _topics.TryAdd(path, new ConcurrentDictionary<string, Subscription>());
            return new TopicDescription { Path = path };
        }

        public bool SubscriptionExists(string topicPath, string name)
        {
            return _topics[topicPath].ContainsKey(name);
        }

        public SubscriptionDescription GetSubscription(string topicPath, string name)
        {
            if (!SubscriptionExists(topicPath, name)) throw new ArgumentException(name + " does not exist.");
            return new SubscriptionDescription { Path = name };
        }

        public SubscriptionDescription CreateSubscription(string topicPath, string name)
        {
            _topics[topicPath].TryAdd(name, new Subscription());
            return new SubscriptionDescription { Path = name };
        }

        public void DeleteSubscription(string topicPath, string name)
        {
            _topics[topicPath].TryRemove(name, out _);
        }
    }
}

namespace Microsoft.ServiceBus.Messaging
{
    public class TopicDescription
    {
        public string Path { get; set; }
    }

    public class SubscriptionDescription
    {
        public string Path { get; set; }
    }

    public enum ReceiveMode
    {
        PeekLock
    }

    internal class Subscription
    {
        public Action<BrokeredMessage> Callback;
    }

    public class TopicClient
    {
        private readonly string _connectionString;

        private TopicClient(string connectionString, string path)
        {
            _connectionString = connectionString;
            Path = path;
        }

        public string Path { get; private set; }

        public static TopicClient CreateFromConnectionString(string connectionString, string path)
        {
            return new TopicClient(connectionString, path);
        }

        public void Send(BrokeredMessage message)
        {
            foreach (var subscription in NamespaceManager.Topic(_connectionString, Path).Values)
            {
                var callback = subscription.Callback;
                // A message sent while a subscription has no callback is lost here; a real
                // subscription keeps it until it is received.
                if (callback != null)
                {
                    var copy = new BrokeredMessage(message);
                    Task.Run(() =>
                    {
                        // A callback that throws just drops the message here; the real client
                        // abandons it for redelivery.
                        try { callback(copy); }
                        catch (Exception) { }
                    });
                }
            }
        }
    }

    public class SubscriptionClient
    {
        private readonly Subscription _subscription;

        private SubscriptionClient(Subscription subscription, string topicPath, string name)
        {
            _subscription = subscription;
            TopicPath = topicPath;
            Name = name;
        }

        public string TopicPath { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// The mode is ignored here, unlike the real client, where it picks peek-lock or
        /// receive-and-delete.
        /// </summary>
        public static SubscriptionClient CreateFromConnectionString(string connectionString, string topicPath, string name, ReceiveMode mode)
        {
            return new SubscriptionClient(NamespaceManager.Topic(connectionString, topicPath)[name], topicPath, name);
        }

        public void OnMessage(Action<BrokeredMessage> callback)
        {
            _subscription.Callback = callback;
        }

        public void Close()
        {
            _subscription.Callback = null;
        }
    }

    public class BrokeredMessage
    {
        private readonly byte[] _body;

        public BrokeredMessage(object body)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(body.GetType()).WriteObject(stream, body);
                _body = stream.ToArray();
            }
        }

        internal BrokeredMessage(BrokeredMessage original)
        {
            _body = original._body;
            Properties = new Dictionary<string, object>(original.Properties);
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public bool IsBodyConsumed { get; private set; }

        public T GetBody<T>()
        {
            if (IsBodyConsumed) throw new InvalidOperationException("The message body has already been consumed.");
            IsBodyConsumed = true;
            return (T)new DataContractSerializer(typeof(T)).ReadObject(new MemoryStream(_body));
        }

        // Each subscription gets its own copy at once, so there is no lock to settle.
        public void Complete()
        {
        }

        /// <summary>
        /// Abandon does nothing here, while the real one releases the lock so the message is
        /// delivered again.
        /// </summary>
        public void Abandon()
        {
        }
    }
}
