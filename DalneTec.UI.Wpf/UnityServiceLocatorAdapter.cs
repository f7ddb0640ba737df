/*
 * Adapts a Unity container to the CommonServiceLocator base class. Single lookups resolve by
 * service type and optional name, and all-instance lookups pass to ResolveAll. The container is
 * supplied by the caller and held for the adapter's lifetime.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using Unity;

namespace DalneTec.UI.Wpf
{
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _unityContainer;

        public UnityServiceLocatorAdapter(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _unityContainer.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _unityContainer.ResolveAll(serviceType);
        }
    }
}
