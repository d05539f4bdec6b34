using System;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface IServiceProviderHelperWrapper
    {
        T AccessService<T>(object serviceProvider) where T : class;
    }

    /// <summary>
    /// Gets a service of an object: the object itself when it is one, else what it provides.
    /// </summary>
    public class ServiceProviderHelperWrapper : IServiceProviderHelperWrapper
    {
        public T AccessService<T>(object serviceProvider) where T : class
        {
            return serviceProvider as T ?? (serviceProvider as IServiceProvider)?.GetService(typeof(T)) as T;
        }
    }
}
