/*
 * Central hub that gathers transport providers through MEF imports and routes messages across
 * them. Sending stamps the bus id on a wrapper and passes it to each provider whose scope flags
 * fall within the requested scope, with one task per provider. Listening merges the matching
 * providers' streams. A memory cache keyed by message id, shared by every Listen on this bus, lets
 * each message through once before it is unwrapped to T. Providers are built on first access to
 * Providers and are disposed with the bus.
 */
using BraleDor.UnifiedMessageBus.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace BraleDor.UnifiedMessageBus
{
    [Export(typeof(Bus))]
    public class Bus : IDisposable
    {     
        [ImportMany]
        IEnumerable<Lazy<IUnifiedMessageBusProvider>> _importedProviders = null;

        [ImportMany]
        IEnumerable<Lazy<IMessageService>> _importedMessageServices = null;

        public Bus()
        {
            Id = new Guid();
        }

        bool _disposedValue = false;

        List<IUnifiedMessageBusProvider> _providers = null;

        /// <summary>
        /// Resolves each imported provider once and caches the list; with no imports the list is
        /// empty.
        /// </summary>
        public List<IUnifiedMessageBusProvider> Providers
        {
            get
            {
                if (_providers == null)
                {
                    _providers = (_importedProviders ?? Enumerable.Empty<Lazy<IUnifiedMessageBusProvider>>()).Select(p => p.Value).ToList();
                }
                return _providers;
            }
        }

        /// <summary>
        /// Forces creation of every imported message service; the resulting list is discarded, so
        /// only what their construction does has any effect.
        /// </summary>
        public void InitializeMessageServices()
        {
            (_importedMessageServices ?? Enumerable.Empty<Lazy<IMessageService>>()).Select(s => s.Value).ToList();
        }

        private MemoryCache _cache = new MemoryCache("Messages");
        public Guid Id { get; set; }

        private object _syncRoot = new object();

        public IObservable<T> Listen<T>(Scope scope)
        {
            // A provider matches when all its scope bits are in the requested scope: LocalMachine
            // (4) with All (255) gives 4 & 255 = 4, a match, while Global (8) with Application (2)
            // gives 0, no match; a provider with Unknown (0) matches any scope.
            return Providers.Where(p => (p.Scope & scope) == p.Scope).Select(p => p.Listen<T>())
                                .Merge()
                                .Where(m => _cache.Get(m.Id.ToString()) == null)
                                .Select(m =>
                                {
                                    // The cache check above and this Add together drop an id
                                    // already seen, for example the same message arriving through
                                    // two providers within the 30-minute sliding window.
                                    if (RegisterMessage(m))
                                    {
                                        return m.Unwrap<T>();
                                    }

                                    return default(T);
                                })
                                .Where(m => !object.Equals(m, default(T)));
        }

        public List<Task> Send<T>(T message, Scope scope)
        {
            // An existing wrapper is sent as is and keeps its id; any other value gets a new
            // wrapper with a fresh id.
            var m = message as MessageWrapper ?? new MessageWrapper(message);
            return SendWrappedMessage(m, scope);
        }

        public List<Task> SendWrappedMessage(MessageWrapper wrappedMessage, Scope scope)
        {
            wrappedMessage.SenderId = this.Id;
            // Each matching provider's Send runs on its own task, so an exception from a provider
            // shows up only in its returned task.
            return Providers.Where(p => (p.Scope & scope) == p.Scope && p.Id != wrappedMessage.Id)
                             .Select(p => new TaskFactory().StartNew(() => p.Send(wrappedMessage)))
                             .ToList();

        }

        public bool RegisterMessage(MessageWrapper message)
        {
            // MemoryCache.Add returns false when the key is already cached, which is how Listen
            // learns a message is a duplicate.
            return _cache.Add(message.Id.ToString(), message, new CacheItemPolicy()
            {
                SlidingExpiration = TimeSpan.FromMinutes(30)
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Reading Providers here creates the providers if they were never used; only
                    // those implementing IDisposable are disposed.
                    Providers.OfType<IDisposable>().ToList().ForEach(p => p.Dispose());
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
