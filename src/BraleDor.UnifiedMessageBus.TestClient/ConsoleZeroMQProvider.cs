/*
 * Exposes the local-machine provider unchanged through an empty parameterless constructor.
 */
using BraleDor.UnifiedMessageBus.ZeroMQProvider;

namespace BraleDor.UnifiedMessageBus.TestClient
{
    public class ConsoleZeroMQProvider : LocalMachineProvider
    {
        public ConsoleZeroMQProvider()
        {
            
        }
    }
}
