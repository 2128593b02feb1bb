/*
 * Merges the incoming streams of the global, local and application demo services into one stream
 * of DemoViewModels. Each item is tagged with the scope it arrived on and is built from the
 * message body with no parent.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BraleDor.UnifiedMessageBus.DemoModels;
using BraleDor.UnifiedMessageBus.DemoWpfModule.ViewModels;
using BraleDor.UnifiedMessageBus.Models;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Services
{
    [Export(typeof(DemoMessageService))]
    public class DemoMessageService
    {
        /// <summary>
        /// The merge subscribes from the constructor, so items that arrive before anyone subscribes
        /// to Relay are dropped rather than replayed.
        /// </summary>
        private Subject<DemoViewModel> _relay = new Subject<DemoViewModel>();

        [ImportingConstructor]
        public DemoMessageService(GlobalDemoMessageService global, LocalDemoMessageService local, ApplicationDemoMessageService app)
        {
            Observable.Merge
            (
                global.Listen().Select(m => new DemoViewModel(null, m.Body) { Scope = Scope.Global }),
                local.Listen().Select(m => new DemoViewModel(null, m.Body) { Scope = Scope.Local }),
                app.Listen().Select(m => new DemoViewModel(null, m.Body) { Scope = Scope.Application })
            )
            .Subscribe(m => _relay.OnNext(m));
        } 

        public IObservable<DemoViewModel> Relay { get { return _relay; } }
    }
}
