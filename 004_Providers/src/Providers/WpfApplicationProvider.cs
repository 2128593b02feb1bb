using BraleDor.UnifiedMessageBus.ReactiveProvider;
using System.ComponentModel.Composition;

namespace BraleDor.UnifiedMessageBus.DemoWpf.Providers
{
    [Export(typeof(IUnifiedMessageBusProvider))]
    public class WpfApplicationProvider : BraleDor.UnifiedMessageBus.ReactiveProvider.Provider
    {
        public WpfApplicationProvider() : base() { }
    }
}
