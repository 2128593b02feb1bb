/*
 * Exposes the local-machine provider through MEF as an IUnifiedMessageBusProvider so composition
 * can find it, adding no behaviour of its own.
 */
using System.ComponentModel.Composition;
using BraleDor.UnifiedMessageBus.Models;
using BraleDor.UnifiedMessageBus.ZeroMQProvider;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Providers
{
    [Export(typeof(IUnifiedMessageBusProvider))]
    public class WpfZeroMQProvider : LocalMachineProvider
    {
        public WpfZeroMQProvider()
            : base()
        {
        }
    }
}
