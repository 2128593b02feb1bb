using System;
using System.ComponentModel.Composition.Hosting;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace BraleDor.UnifiedMessageBus.WebHost
{
    public class Program
    {
        private const string Url = "http://localhost:56752/";

        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();

            // Web API runs in memory: each HttpListener context is relayed into this HttpServer.
            var server = new HttpMessageInvoker(new HttpServer(CreateConfiguration(AppDomain.CurrentDomain.BaseDirectory)));
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    // Each request runs on its own task so that a slow request does not hold up
                    // GetContext.
                    Task.Run(() => Relay(server, context));
                }
            });

            Console.WriteLine($"Serving {Url}api/messages\nHit ENTER to end program.");
            Console.ReadLine();
            listener.Stop();
        }

        public static HttpConfiguration CreateConfiguration(string directory)
        {
            // Besides this assembly, BraleDor.*.dll files in the base directory are scanned, which
            // is where exports such as MessageCache are found.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(Program).Assembly), new DirectoryCatalog(directory, "BraleDor.*.dll"));
            // true makes the container thread-safe, which concurrent requests need.
            var config = new HttpConfiguration { DependencyResolver = new MefDependencyResolver(new CompositionContainer(catalog, true)) };
            // With no {controller} segment, every call to api/messages reaches MessageController.
            // PUT selects Put and POST selects Post by method-name prefix.
            config.Routes.MapHttpRoute("Messages", "api/messages", new { controller = "Message" });
            return config;
        }

        private static async Task Relay(HttpMessageInvoker server, HttpListenerContext context)
        {
            using (var output = context.Response)
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url) { Content = new StreamContent(context.Request.InputStream) };
                foreach (var name in context.Request.Headers.AllKeys)
                {
                    var values = context.Request.Headers.GetValues(name);
                    // Headers the request collection rejects, such as Content-Type, go on the
                    // content instead, so the JSON body can still be read.
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }

                using (var response = await server.SendAsync(request, CancellationToken.None))
                {
                    output.StatusCode = (int)response.StatusCode;
                    if (response.Content != null)
                    {
                        output.ContentType = response.Content.Headers.ContentType?.ToString();
                        await response.Content.CopyToAsync(output.OutputStream);
                    }
                }
            }
        }
    }
}
