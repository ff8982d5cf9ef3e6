using DataGridModule.Views;
using Prism.Modularity;
using Prism.Regions;
using Unity;

namespace DataGridModule
{
    /// <summary>
    /// The dependency makes Prism initialize CommonModule, and with it the hub, before this module.
    /// </summary>
    [Module(ModuleName = "DataGridModuleModule")]
    [ModuleDependency("CommonModule")]
    public class DataGridModuleModule : IModule
    {
        private IRegionManager _regionManager;
        private IUnityContainer _container;

        public DataGridModuleModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        /// <summary>
        /// One grid state for the module; the grid view opens in the main region at startup.
        /// </summary>
        public void Initialize()
        {
            _container.RegisterSingleton<IDataGrid, RegisterDataGrid>();
            _regionManager.RegisterViewWithRegion("MainRegion", typeof(DataGridView));
        }
    }
}
