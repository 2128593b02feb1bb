/*
 * Resolves Web API services from a MEF container and keeps every export it hands out, so that
 * disposing the resolver releases them. BeginScope gives each request a new resolver over the same
 * container with its own empty export list, so the NonShared parts a request resolves are released
 * when that request's scope is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Web.Http.Dependencies;

namespace BraleDor.UnifiedMessageBus.WebHost
{
    public class MefDependencyResolver : IDependencyResolver
    {
        private readonly CompositionContainer _container;
        private readonly List<Lazy<object>> _exports = new List<Lazy<object>>();

        public MefDependencyResolver(CompositionContainer container)
        {
            _container = container;
        }

        public IDependencyScope BeginScope()
        {
            return new MefDependencyResolver(_container);
        }

        public object GetService(Type serviceType)
        {
            return GetServices(serviceType).FirstOrDefault();
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // ToList fixes the export objects, so the ones recorded for release are the same ones
            // whose values are returned.
            var exports = _container.GetExports(serviceType, null, null).ToList();
            lock (_exports)
            {
                _exports.AddRange(exports);
            }
            return exports.Select(e => e.Value);
        }

        // Lets the container drop the request's controllers, which are NonShared and disposable.
        public void Dispose()
        {
            _container.ReleaseExports(_exports);
        }
    }
}
