/*
 * Prism module that loads after CommonModule and registers the ports, debug, chart and SCADA views
 * for navigation with Unity. It then places the ports view in the main region and two ribbon tabs
 * in the menu region.
 */
using Unity;
using PortModule.Views;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;


namespace PortModule
{
    [Module(ModuleName = "PortModuleModule")]
    [ModuleDependency("CommonModule")]
    public class PortModuleModule : IModule
    {
        private IRegionManager _regionManager;
        private IUnityContainer _container;

        /// <summary>
        /// Public constructor of Port module.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="regionManager">Manager for managing views.</param>
        public PortModuleModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        /// <summary>
        /// Initializes port module.
        /// </summary>
        public void Initialize()
        {
            // PortsView is registered without an explicit name, while the other three use their
            // type name as the navigation key.
            _container.RegisterTypeForNavigation<PortsView>();
            _container.RegisterTypeForNavigation<CommDebugView>(nameof(CommDebugView));
            _container.RegisterTypeForNavigation<ChartsView>(nameof(ChartsView));
            _container.RegisterTypeForNavigation<ScadaView>(nameof(ScadaView));

            // View discovery: the container builds the view when the named region is created, so
            // it does not need to exist yet.
            _regionManager.RegisterViewWithRegion("MainRegion", typeof(PortsView));
            _regionManager.RegisterViewWithRegion("MenuRegion", typeof(PortsRibbonView));
            _regionManager.RegisterViewWithRegion("MenuRegion", typeof(ChartsRibbonView));
        }
    }
}
