/*
 * Exposes the reactive Provider to MEF as an IUnifiedMessageBusProvider export, adding no
 * behaviour of its own.
 */
using BraleDor.UnifiedMessageBus.ReactiveProvider;
using System.ComponentModel.Composition;

namespace BraleDor.UnifiedMessageBus.DemoWpf.Providers
{
    [Export(typeof(IUnifiedMessageBusProvider))]
    public class WpfApplicationProvider : Provider
    {
        public WpfApplicationProvider() : base() { }
    }
}
