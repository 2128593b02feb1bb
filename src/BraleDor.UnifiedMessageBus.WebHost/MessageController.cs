/*
 * Web API endpoint over a shared MessageCache: Put stores a sent message, and Post returns the
 * cached messages selected by the caller's last retrieval time. NonShared makes MEF build a new
 * controller for each resolution, and the request scope's Dispose then releases it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using BraleDor.UnifiedMessageBus.WebCommon;

namespace BraleDor.UnifiedMessageBus.WebHost
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageController : ApiController, IMessageController
    {
        [ImportingConstructor]
        public MessageController(MessageCache messageCache)
        {
            MessageCache = messageCache;
        }

        public MessageCache MessageCache { get; private set; }

        public void Put(HttpRequestMessage httpRequest, PutMessageRequest request)
        {
            MessageCache.AddMessage(request.Message);
        }

        public Task<List<JsonMessageWrapper>> Post(HttpRequestMessage httpRequest, PostMessageRequest request)
        {
            // Passes the ticks of LastRetrieval; the web tests expect only messages stored after
            // that time.
            return MessageCache.GetMessages(request.LastRetrieval.Ticks);
        }
    }
}
