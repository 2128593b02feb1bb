/*
 * Exchanges messages between processes over HTTP. Posted messages sit in a shared in-memory cache
 * keyed by the UTC tick count at insertion. A polling provider asks a web endpoint for messages
 * newer than its last successful poll and sends its own messages with PUT. Messages travel as JSON
 * wrappers: the body is serialized when the wrapper is built and rebuilt by matching TypeFullName
 * against the loaded types. The request classes and the controller interface define what the
 * provider and the endpoint exchange.
 */
using BraleDor.UnifiedMessageBus.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace BraleDor.UnifiedMessageBus.WebCommon
{
    /// <summary>
    /// The MEF export uses the Shared creation policy, so a container hands out a single cache
    /// instance, named after the Shared scope.
    /// </summary>
    [Export(typeof(MessageCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageCache : MemoryCache
    {
        private IDisposable _subscription;

        public MessageCache()
            : base(Scope.Shared.ToString())
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        public virtual void AddMessage(object message)
        {
            // The key is the insertion time in ticks as text, which GetMessages parses back to a
            // long to select newer entries.
            this.Add(new CacheItem(DateTime.UtcNow.Ticks.ToString(), message),
                new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
        }

        public virtual async Task<List<JsonMessageWrapper>> GetMessages(long ticks)
        {
            // The comparison is strict: with ticks 100, entries keyed 101 and above are returned
            // and 100 is not. Values that are not already JSON wrappers are wrapped here, which
            // serializes their body.
            return this.ToList().Where(kvp => long.Parse(kvp.Key.ToString()) > ticks)
                .Select(kvp => kvp.Value as JsonMessageWrapper ?? new JsonMessageWrapper(kvp.Value))
                .ToList();
        }
    }

    public class JsonMessageWrapper : MessageWrapper
    {
        public JsonMessageWrapper()
        {

        }

        public JsonMessageWrapper(object body)
            : base(body)
        {
            Body = JsonConvert.SerializeObject(body);
        }

        public override object GetBodyObject()
        {
            // Searches every type in every loaded assembly and takes the first whose full name
            // matches. If none matches, the raw JSON string is returned instead.
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(t => t.GetTypes()).FirstOrDefault(t => t.FullName == TypeFullName);
            if (type == null)
                return Body;
            return JsonConvert.DeserializeObject(Body as string, type);
        }
    }

    public class PostMessageRequest
    {
        public Guid SubscriptionId { get; set; }
        public DateTime LastRetrieval { get; set; }
    }

    public class PutMessageRequest
    {
        public Guid SubscriptionId { get; set; }
        public JsonMessageWrapper Message { get; set; }
        public Scope Scope { get; set; }

    }

    public abstract class WebProvider : PollingProvider
    {
        public WebProvider(string url, Guid id, TimeSpan pollingInterval)
            : base(Scope.Shared, pollingInterval)
        {
            Id = id;
            Url = url;
            Scope = Scope.Shared;
        }

        public string Url { get; set; }
        public DateTime LastPost { get; set; }

        protected virtual HttpClient CreateClient()
        {
            var httpClient = new HttpClient();
            // Url must be absolute, because "api/messages" below is resolved relative to it.
            httpClient.BaseAddress = new Uri(Url);

            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept
                .Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        override protected List<MessageWrapper> Poll()
        {
            // The time is captured before the request is sent, and LastPost only advances on
            // success. A failed poll therefore asks again for the same window next time.
            var lastPost = DateTime.UtcNow;
            using (var client = CreateClient())
            {
                var response = client.PostAsJsonAsync("api/messages", new PostMessageRequest { SubscriptionId = Id, LastRetrieval = LastPost }).Result;
                if (response.IsSuccessStatusCode)
                {
                    LastPost = lastPost;
                    return response.Content.ReadAsAsync<List<JsonMessageWrapper>>().Result.OfType<MessageWrapper>().ToList();
                }
                return new List<MessageWrapper>();
            }
        }

        override public void Send(MessageWrapper message)
        {
            var wrapper = message as JsonMessageWrapper;
            if(wrapper == null)
            {
                // Only the body, Id and SenderId are carried into the new JSON wrapper.
                wrapper = new JsonMessageWrapper(message.Body) { Id = message.Id, SenderId = message.SenderId };
            }
            using (var client = CreateClient())
            {
                var response = client.PutAsJsonAsync("api/messages", new PutMessageRequest { SubscriptionId = Id, Scope = this.Scope, Message = wrapper }).Result;
                if (!response.IsSuccessStatusCode)
                {
                    // Any non-success status on PUT surfaces as an exception to the caller.
                    throw new Exception("Failed to receive.");
                }
            }
        }
    }

    public interface IMessageController
    {
        MessageCache MessageCache { get; }
        void Put(HttpRequestMessage httpRequest, PutMessageRequest request);
        Task<List<JsonMessageWrapper>> Post(HttpRequestMessage httpRequest, PostMessageRequest request);
    }
}
