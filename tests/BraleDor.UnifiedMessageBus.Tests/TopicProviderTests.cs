/*
 * Tests TopicProvider against the General topic: delivery between two providers, delivery to two
 * listeners of one provider, and no delivery after a subscription is deleted. Each provider
 * instance stands for its own subscription.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using BraleDor.UnifiedMessageBus.AzureServiceProvider;
using BraleDor.UnifiedMessageBus.DemoModels;
using BraleDor.UnifiedMessageBus.Models;
using Xunit;

namespace BraleDor.UnifiedMessageBus.Tests
{
    public class TopicProviderTests
    {
        private class GeneralTopicProvider : TopicProvider
        {
            /// <summary>
            /// A new Guid string for each instance, so no two providers share that value and each
            /// acts as a separate subscription.
            /// </summary>
            public GeneralTopicProvider()
                : base("Endpoint=sb://tests.local/;SharedAccessKeyName=Tests", "General", Guid.NewGuid().ToString())
            {
            }
        }

        private static Bus TopicBus(TopicProvider provider)
        {
            var bus = new Bus();
            bus.Providers.Add(provider);
            return bus;
        }

        [Fact]
        public void AMessageReachesAnotherSubscriptionOfTheTopic()
        {
            var receivingBus = TopicBus(new GeneralTopicProvider());
            var received = receivingBus.Listen<DemoMessage>(Scope.Global).FirstAsync().Timeout(BusTests.Wait).ToTask();
            var wrapper = new MessageWrapper(BusTests.Message("external"));

            // A second provider on the same topic sends, so the message has to cross between
            // subscriptions.
            TopicBus(new GeneralTopicProvider()).SendWrappedMessage(wrapper, Scope.Global);

            Assert.Equal("external", received.Result.Body.Data);
            // False shows the receiving bus had already registered the delivered id.
            Assert.False(receivingBus.RegisterMessage(new MessageWrapper { Id = wrapper.Id }));
        }

        [Fact]
        public void EveryListenerGetsTheBodyThatCanBeReadOnce()
        {
            var provider = new GeneralTopicProvider();
            var first = provider.Listen<DemoMessage>().FirstAsync().Timeout(BusTests.Wait).ToTask();
            var second = provider.Listen<DemoMessage>().FirstAsync().Timeout(BusTests.Wait).ToTask();

            provider.Send(new MessageWrapper(BusTests.Message("twice")));

            // Each listener unwraps its own result; since the body can be read only once, both
            // succeeding means each listener got a readable copy.
            Assert.Equal("twice", first.Result.Unwrap<DemoMessage>().Body.Data);
            Assert.Equal("twice", second.Result.Unwrap<DemoMessage>().Body.Data);
        }

        [Fact]
        public void ADeletedSubscriptionReceivesNothing()
        {
            var sender = new GeneralTopicProvider();
            var deleted = new GeneralTopicProvider();
            var lost = new List<MessageWrapper>();
            deleted.Listen<DemoMessage>().Subscribe(lost.Add);
            // The sender's own listener confirms the message went out, which bounds how long to
            // wait for the deleted one.
            var delivered = sender.Listen<DemoMessage>().FirstAsync().Timeout(BusTests.Wait).ToTask();

            deleted.DeleteSubscription();
            sender.Send(new MessageWrapper(BusTests.Message("after delete")));

            delivered.Wait();
            // Leaves time for a late delivery to the deleted subscription before lost is checked.
            Thread.Sleep(500);
            Assert.Empty(lost);
        }
    }
}
