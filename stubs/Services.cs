// Stand-in for the host application's service registry: ServiceProvider.Instance, ServiceAccess and the
// ISpServiceProvider that the host hands to LibraryManager.Initialize are one registry, keyed by the
// GUID of the service interface.
using System;
using System.Collections.Generic;
using torneTec.Common.ServiceProviderInterfaces;
using torneTec.Visualization;

namespace torneTec.Common.ServiceProviderInterfaces
{
    public interface ISpServiceProvider
    {
        object GetService(Guid serviceGuid);

        void RegisterService(object service, Guid serviceGuid);
    }

    public interface IClientComponent
    {
    }
}

namespace torneTec.Visualization
{
    public class ServiceProvider : ISpServiceProvider
    {
        private readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();

        public static ServiceProvider Instance { get; } = new ServiceProvider();

        public object GetService(Guid serviceGuid)
        {
            services.TryGetValue(serviceGuid, out var service);
            return service;
        }

        public void RegisterService(object service, Guid serviceGuid)
        {
            services[serviceGuid] = service;
        }

        public T GetService<T>() where T : class
        {
            return GetService(typeof(T).GUID) as T;
        }
    }
}

namespace torneTec.Common.Types.Utilities
{
    public static class ServiceAccess
    {
        public static T GetService<T>() where T : class
        {
            return ServiceProvider.Instance.GetService<T>();
        }

        public static void RegisterService<T>(T service)
        {
            ServiceProvider.Instance.RegisterService(service, typeof(T).GUID);
        }
    }
}

namespace CmnDsConfigurationInterfaces
{
    [System.Runtime.InteropServices.Guid("5B0E2D6C-3F4A-4C1E-9D7B-2A8E6F1C4D90")]
    public interface IEnvironmentAccessor
    {
        string ApplicationSettingsPath { get; }
    }
}
