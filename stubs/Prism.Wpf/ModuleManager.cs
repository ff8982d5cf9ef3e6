// Stand-in for Prism's module manager (Prism.Modularity.IModuleManager, ModuleManager): called members only.
using System;
using Unity;

namespace Prism.Modularity
{
    public class LoadModuleCompletedEventArgs : EventArgs
    {
        public LoadModuleCompletedEventArgs(ModuleInfo moduleInfo)
        {
            ModuleInfo = moduleInfo;
        }

        public ModuleInfo ModuleInfo { get; }
    }

    public interface IModuleManager
    {
        void Run();
        event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog catalog;
        private readonly IUnityContainer container;

        public ModuleManager(IModuleCatalog catalog, IUnityContainer container)
        {
            this.catalog = catalog;
            this.container = container;
        }

        /// <summary>Raised after each module's Initialize.</summary>
        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        /// <summary>Makes each module of the catalog from the container and initialises it, in dependency order.</summary>
        public void Run()
        {
            foreach (ModuleInfo module in catalog.Modules)
            {
                ((IModule)container.Resolve(module.ModuleType)).Initialize();
                LoadModuleCompleted?.Invoke(this, new LoadModuleCompletedEventArgs(module));
            }
        }
    }
}
