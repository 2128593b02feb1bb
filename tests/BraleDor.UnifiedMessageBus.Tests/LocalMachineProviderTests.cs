/*
 * Checks that two buses on one machine, each with its own ConsoleZeroMQProvider, exchange a Local
 * message and that the receiver records its id.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using BraleDor.UnifiedMessageBus.DemoModels;
using BraleDor.UnifiedMessageBus.Models;
using BraleDor.UnifiedMessageBus.TestClient;
using Xunit;

namespace BraleDor.UnifiedMessageBus.Tests
{
    public class LocalMachineProviderTests
    {
        [Fact]
        public void AMessageReachesAnotherBusOnTheMachine()
        {
            var sender = new ConsoleZeroMQProvider();
            var receiver = new ConsoleZeroMQProvider();
            // Two providers in one process must not pick the same port.
            Assert.NotEqual(sender.Port, receiver.Port);
            var sendingBus = new Bus();
            sendingBus.Providers.Add(sender);
            var receivingBus = new Bus();
            receivingBus.Providers.Add(receiver);
            var received = receivingBus.Listen<DemoMessage>(Scope.Local).FirstAsync().Timeout(BusTests.Wait).ToTask();
            var wrapper = new MessageWrapper(BusTests.Message("local"));

            // Subscribers take a moment to connect: resend until one copy arrives.
            while (!received.Wait(200))
            {
                // The same wrapper is resent each time, so every copy carries one id.
                sendingBus.SendWrappedMessage(wrapper, Scope.Local);
            }

            Assert.Equal("local", received.Result.Body.Data);
            // False means the receiving bus had already registered this id.
            Assert.False(receivingBus.RegisterMessage(new MessageWrapper { Id = wrapper.Id }));
        }
    }
}
