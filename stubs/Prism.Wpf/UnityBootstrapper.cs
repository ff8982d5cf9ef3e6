// Stand-in for Prism 6's UnityBootstrapper and RegisterTypeForNavigation (Prism.Unity): called members only.
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    public static class UnityExtensions
    {
        /// <summary>Registers a view for RequestNavigate under <paramref name="name"/> (default: the type's name).</summary>
        public static IUnityContainer RegisterTypeForNavigation<T>(this IUnityContainer container, string name = null)
        {
            return container.RegisterType<object, T>(name ?? typeof(T).Name);
        }
    }

    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; set; }
        protected IModuleCatalog ModuleCatalog { get; set; }
        protected DependencyObject Shell { get; set; }

        /// <summary>Container and services, region adapters, the shell, then the modules in dependency order.</summary>
        public void Run()
        {
            ModuleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            ConfigureRegionAdapterMappings();
            ConfigureDefaultRegionBehaviors();
            // Regions named in the shell's XAML are made by this region manager.
            RegionManager.SetAppRegionManager((RegionManager)Container.Resolve<IRegionManager>());
            Shell = CreateShell();
            if (Shell != null)
                InitializeShell();
            InitializeModules();
        }

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>Registers the bootstrapper's services as singletons (Unity resolves the container itself already).</summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(ModuleCatalog);
            Container.RegisterSingleton<IModuleManager, ModuleManager>();
            // Made here, on the UI thread, so UIThread subscribers are called through the dispatcher.
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            Container.RegisterSingleton<RegionViewRegistry>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            Container.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            Container.RegisterSingleton<RegionAdapterMappings>();
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = Container.Resolve<RegionAdapterMappings>();
            mappings.RegisterMapping(typeof(ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
            return mappings;
        }

        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            var factory = Container.Resolve<IRegionBehaviorFactory>();
            factory.AddIfMissing(AutoPopulateRegionBehavior.BehaviorKey, typeof(AutoPopulateRegionBehavior));
            return factory;
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }
    }
}
