/*
 * Builds a web provider from a fixed localhost address, a fresh random Guid and a ten-second span.
 */
using System;
using BraleDor.UnifiedMessageBus.WebCommon;

namespace BraleDor.UnifiedMessageBus.TestClient
{
    public class ConsoleWebProvider : WebProvider
    {
        public ConsoleWebProvider() : base("http://localhost:56752/", Guid.NewGuid(), TimeSpan.FromSeconds(10))
        {
            
        }
    }
}
