/*
 * Tests Bus routing by scope, single delivery of a message id, relaying by a message service, and
 * MEF composition of a bus with its providers and services. Buses get an ApplicationProvider,
 * which is an empty exported Provider subclass. Listeners are turned into tasks before anything is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using BraleDor.UnifiedMessageBus.DemoModels;
using BraleDor.UnifiedMessageBus.Models;
using BraleDor.UnifiedMessageBus.ReactiveProvider;
using Xunit;

namespace BraleDor.UnifiedMessageBus.Tests
{
    [Export(typeof(IUnifiedMessageBusProvider))]
    public class ApplicationProvider : Provider
    {
    }

    [Export(typeof(IMessageService))]
    public class ApplicationMessageService : MessageService<DemoMessage>
    {
        /// <summary>
        /// The service that MEF builds relays into this static subject, so the composition test can
        /// observe an instance it never constructs.
        /// </summary>
        public static readonly Subject<DemoMessage> Exported = new Subject<DemoMessage>();

        [ImportingConstructor]
        public ApplicationMessageService(Bus bus) : this(bus, Exported) { }

        /// <summary>
        /// Tests pass their own subject here so they do not share Exported.
        /// </summary>
        public ApplicationMessageService(Bus bus, ISubject<DemoMessage> relay) : base(bus, relay) { }

        protected override void Initialize()
        {
            // Sets the scope this service relays; the relay tests send on Application to match.
            Scope = Scope.Application;
        }
    }

    public class BusTests
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public static DemoMessage Message(string data)
        {
            return new DemoMessage { Body = new DemoModel { Data = data } };
        }

        private static Bus ApplicationBus()
        {
            var bus = new Bus();
            bus.Providers.Add(new ApplicationProvider());
            return bus;
        }

        [Fact]
        public void SendReachesListenersOfItsScopeOnly()
        {
            var bus = ApplicationBus();
            // ToList yields only when the Local sequence completes, so the later Wait needs it to
            // end within Wait with nothing collected.
            var local = bus.Listen<DemoMessage>(Scope.Local).ToList().ToTask();
            var received = bus.Listen<DemoMessage>(Scope.Application).FirstAsync().Timeout(Wait).ToTask();

            bus.Send(Message("routed"), Scope.Application);

            Assert.Equal("routed", received.Result.Body.Data);
            Assert.True(local.Wait(Wait));
            Assert.Empty(local.Result);
        }

        [Fact]
        public void AMessageIdIsDeliveredOnce()
        {
            var bus = ApplicationBus();
            var received = new List<DemoMessage>();
            // Do adds each delivery to received, and the task completes on the first one.
            var first = bus.Listen<DemoMessage>(Scope.Application).Do(received.Add).FirstAsync().Timeout(Wait).ToTask();
            var wrapper = new MessageWrapper(Message("once"));

            // The same wrapper is sent twice, so both sends carry one message id.
            bus.SendWrappedMessage(wrapper, Scope.Application);
            bus.SendWrappedMessage(wrapper, Scope.Application);

            first.Wait();
            // Gives a second delivery time to arrive before the count is checked.
            Thread.Sleep(500);
            Assert.Single(received);
        }

        [Fact]
        public void MessageServiceRelaysItsScopeUntilDisposed()
        {
            var bus = ApplicationBus();
            var service = new ApplicationMessageService(bus, new Subject<DemoMessage>());
            // This list completes only when the service's stream ends, which Dispose is expected
            // to cause.
            var relayed = service.Listen().ToList().ToTask();
            var first = service.Listen().FirstAsync().Timeout(Wait).ToTask();

            bus.Send(Message("relayed"), Scope.Application);
            // Waits until the message has been relayed, so Dispose cannot come before it.
            first.Wait();
            service.Dispose();

            Assert.True(relayed.Wait(Wait));
            Assert.Equal("relayed", Assert.Single(relayed.Result).Body.Data);
        }

        [Fact]
        public void ComposedBusImportsProvidersAndMessageServices()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(Bus), typeof(ApplicationProvider), typeof(ApplicationMessageService)));
            var bus = container.GetExportedValue<Bus>();
            Assert.IsType<ApplicationProvider>(Assert.Single(bus.Providers));

            // Subscribed before InitializeMessageServices and Send, so the relayed message is
            // observed.
            var relayed = ApplicationMessageService.Exported.FirstAsync().Timeout(Wait).ToTask();
            bus.InitializeMessageServices();
            bus.Send(Message("composed"), Scope.Application);

            Assert.Equal("composed", relayed.Result.Body.Data);
        }
    }
}
