/*
 * Tests WebProvider against the web host running in memory: a bus receiving through the server
 * after its first request fails, the Post filter on retrieval time, and Send failing on an error
 * answer. Providers reach the server through an HttpClient over an HttpMessageHandler instead of
 * the network.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using BraleDor.UnifiedMessageBus.DemoModels;
using BraleDor.UnifiedMessageBus.Models;
using BraleDor.UnifiedMessageBus.WebCommon;
using BraleDor.UnifiedMessageBus.WebHost;
using Xunit;

namespace BraleDor.UnifiedMessageBus.Tests
{
    public class WebProviderTests
    {
        /// <summary>
        /// One server for the whole class, so its message cache persists across tests.
        /// </summary>
        private static readonly HttpServer Server = new HttpServer(Program.CreateConfiguration(AppDomain.CurrentDomain.BaseDirectory));

        private class InMemoryWebProvider : WebProvider
        {
            private readonly HttpMessageHandler _server;

            public InMemoryWebProvider(HttpMessageHandler server)
                : base("http://localhost:56752/", Guid.NewGuid(), TimeSpan.FromMilliseconds(100))
            {
                _server = server;
            }

            protected override HttpClient CreateClient()
            {
                // Passing false keeps the shared handler alive when the client is disposed.
                return new HttpClient(_server, false) { BaseAddress = new Uri(Url) };
            }
        }

        private class FailingOnceHandler : DelegatingHandler
        {
            private int _calls;

            public FailingOnceHandler(HttpMessageHandler server)
                : base(server)
            {
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Interlocked counts calls across threads; only the first call throws, as a
                // refused connection would.
                if (Interlocked.Increment(ref _calls) == 1)
                {
                    throw new HttpRequestException("Connection refused");
                }
                return base.SendAsync(request, cancellationToken);
            }
        }

        private static Bus WebBus(HttpMessageHandler server)
        {
            var bus = new Bus();
            bus.Providers.Add(new InMemoryWebProvider(server));
            return bus;
        }

        [Fact]
        public void AMessageReachesAnotherBusThroughTheServerAfterAFailedPoll()
        {
            // Only this bus's first request fails, so it has to recover on a later request to
            // receive the message.
            var receivingBus = WebBus(new FailingOnceHandler(Server));
            var received = receivingBus.Listen<DemoMessage>(Scope.Global).FirstAsync().Timeout(BusTests.Wait).ToTask();
            var wrapper = new MessageWrapper(BusTests.Message("global"));

            // SendWrappedMessage returns tasks; waiting on all of them makes sure the sends have
            // finished before asserting.
            Task.WaitAll(WebBus(Server).SendWrappedMessage(wrapper, Scope.Global).ToArray());

            Assert.Equal("global", received.Result.Body.Data);
            Assert.False(receivingBus.RegisterMessage(new MessageWrapper { Id = wrapper.Id }));
        }

        [Fact]
        public void PostReturnsOnlyMessagesNewerThanLastRetrieval()
        {
            var client = new HttpClient(Server, false) { BaseAddress = new Uri("http://localhost:56752/") };
            // Taken just before the put: messages left in the shared cache by earlier tests are
            // older, so newer should hold only this one.
            var before = DateTime.UtcNow;
            var message = new JsonMessageWrapper(BusTests.Message("stored"));
            client.PutAsJsonAsync("api/messages", new PutMessageRequest { Message = message }).Result.EnsureSuccessStatusCode();

            var newer = client.PostAsJsonAsync("api/messages", new PostMessageRequest { LastRetrieval = before }).Result.Content.ReadAsAsync<List<JsonMessageWrapper>>().Result;
            // A time after the put, so no stored message is newer.
            var none = client.PostAsJsonAsync("api/messages", new PostMessageRequest { LastRetrieval = DateTime.UtcNow }).Result.Content.ReadAsAsync<List<JsonMessageWrapper>>().Result;

            var returned = Assert.Single(newer);
            Assert.Equal(message.Id, returned.Id);
            Assert.Equal(typeof(DemoMessage).FullName, returned.TypeFullName);
            Assert.Empty(none);
        }

        [Fact]
        public void SendThrowsWhenTheServerAnswersWithAnError()
        {
            // A server with an empty configuration has no routes and answers every request with an
            // error.
            var provider = new InMemoryWebProvider(new HttpServer(new HttpConfiguration()));

            Assert.ThrowsAny<Exception>(() => provider.Send(new MessageWrapper(BusTests.Message("lost"))));
        }
    }
}
