using BraleDor.UnifiedMessageBus.Models;
using BraleDor.UnifiedMessageBus.ZeroMQProvider;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Providers
{
    public class WpfZeroMQProvider : LocalMachineProvider
    {
        public WpfZeroMQProvider()
            : base()
        {
        }
    }
}
