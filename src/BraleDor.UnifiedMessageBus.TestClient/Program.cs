/*
 * Drives an interactive console test of the bus: providers are added first, then global and local
 * listeners print received DemoMessage data, and each typed line is sent with scope All.
 */
using System;
using BraleDor.UnifiedMessageBus.DemoModels;

namespace BraleDor.UnifiedMessageBus.TestClient
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var bus = new Bus();

            Console.WriteLine("Add web provider?  [y]es [n]o");
            // Any answer not beginning with n or N, including an empty one, adds the web provider.
            if (Console.ReadLine().ToLower().StartsWith("n"))
            {
                Console.WriteLine("Skipping web provider.");
            }
            else
            {
                var web = new ConsoleWebProvider();
                bus.Providers.Add(web);
            }

            var local = new ConsoleZeroMQProvider();

            bus.Providers.Add(local);

            bus.Listen<DemoMessage>(Models.Scope.Global).Subscribe(log => { Console.WriteLine($"Received a global message:  {log.Body.Data}"); });

            bus.Listen<DemoMessage>(Models.Scope.Local).Subscribe(log => { Console.WriteLine($"Received a local message:  {log.Body.Data}"); });

            Console.WriteLine("Type any data and hit ENTER to send a message.\nHit ENTER with no data to end program.\nNOTE:  Your typing may get interrupted by messages.");

            var line = "";
            // The loop stops on an empty or whitespace-only line, or on a null read at end of
            // input; every other line becomes one message.
            while (!string.IsNullOrWhiteSpace(line = Console.ReadLine()))
            {
                bus.Send(new DemoMessage() {Body = new DemoModel {Data = line}}, Models.Scope.All);
            }
        }
    }
}
