/*
 * Declares three MessageService<DemoMessage> variants that differ only in the Scope their
 * Initialize override assigns: Application, Local or Global. Each is exported twice, as
 * IMessageService and as its own concrete type, so DemoMessageService can import a specific scope.
 * Each constructor hands the imported Bus and a freshly created Subject to the base class, so no
 * two services share a subject.
 */
using System.ComponentModel.Composition;
using System.Reactive.Subjects;
using BraleDor.UnifiedMessageBus.DemoModels;
using BraleDor.UnifiedMessageBus.Models;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Services
{
    [Export(typeof(IMessageService))]
    [Export(typeof(ApplicationDemoMessageService))]
    public class ApplicationDemoMessageService : MessageService<DemoMessage>
    {
        [ImportingConstructor]
        public ApplicationDemoMessageService(Bus bus)
            : base(bus, new Subject<DemoMessage>())
        { }

        protected override void Initialize()
        {
            Scope = Scope.Application;
        }
    }

    [Export(typeof(IMessageService))]
    [Export(typeof(LocalDemoMessageService))]
    public class LocalDemoMessageService : MessageService<DemoMessage>
    {
        [ImportingConstructor]
        public LocalDemoMessageService(Bus bus)
            : base(bus, new Subject<DemoMessage>())
        { }

        protected override void Initialize()
        {
            Scope = Scope.Local;
        }
    }

    [Export(typeof(IMessageService))]
    [Export(typeof(GlobalDemoMessageService))]
    public class GlobalDemoMessageService : MessageService<DemoMessage>
    {
        [ImportingConstructor]
        public GlobalDemoMessageService(Bus bus)
            : base(bus, new Subject<DemoMessage>())
        { }

        protected override void Initialize()
        {
            Scope = Scope.Global;
        }
    }
}
