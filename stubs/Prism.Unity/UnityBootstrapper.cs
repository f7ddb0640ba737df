// Small working replacement for Prism's Unity bootstrapper (Prism.Unity); not the vendor's code.
using System.Windows;
using Prism.Events;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Run creates the Unity container and then takes the steps in Prism's order: configure the
    /// container, configure the service locator, create the shell, initialize the shell.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            ConfigureServiceLocator();
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }
        }

        /// <summary>
        /// Registers the Prism services as singletons.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterSingleton<IEventAggregator, EventAggregator>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
        }

        /// <summary>
        /// The application sets its CommonServiceLocator provider here, over its own adapter.
        /// </summary>
        protected virtual void ConfigureServiceLocator()
        {
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }
    }
}
