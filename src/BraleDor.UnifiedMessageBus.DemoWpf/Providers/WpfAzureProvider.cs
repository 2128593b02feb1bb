/*
 * Exposes a Service Bus topic provider to MEF as an IUnifiedMessageBusProvider, built from fixed
 * connection and topic settings, and deletes its subscription when disposed.
 */
using BraleDor.UnifiedMessageBus.AzureServiceProvider;
using System;
using System.ComponentModel.Composition;

namespace BraleDor.UnifiedMessageBus.DemoWpf.Providers
{
    [Export(typeof(IUnifiedMessageBusProvider))]
    public class WpfAzureProvider : TopicProvider, IDisposable
    {
        private static readonly string connectionString =
            "Endpoint=sb://messagebus.example/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        private static readonly string topicPath = "General";
        /// <summary>
        /// Static, so one new GUID names the subscription for each process run and is shared by
        /// every instance.
        /// </summary>
        private static readonly string subscriptionPath = Guid.NewGuid().ToString();

        public WpfAzureProvider() : base(connectionString, topicPath, subscriptionPath)
        {
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// DeleteSubscription runs only on the first call with disposing true; later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DeleteSubscription();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
