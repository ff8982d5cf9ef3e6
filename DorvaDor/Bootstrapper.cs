using System.IO;
using System.Windows;
using Common;
using DataGridModule;
using PortModule;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using Syncfusion.Windows.Tools.Controls;
using Unity;

namespace DorvaDor
{
    /// <summary>
    /// Builds the container, the shell with its regions, and loads the modules.
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        // The SCADA screen of the last session is saved here (see ScadaViewModel).
        private const string ScadaBackupFile = "\\lanbedex\\BackupSettings.xml";

        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<Shell>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings();
            mappings.RegisterMapping(typeof(DockingManager), Container.Resolve<DockingManagerRegionAdapter.DockingManagerRegionAdapter>());
            return mappings;
        }

        protected override void ConfigureModuleCatalog()
        {
            ModuleCatalog catalog = (ModuleCatalog)ModuleCatalog;
            catalog.AddModule(typeof(CommonModule));
            catalog.AddModule(typeof(PortModuleModule));
            catalog.AddModule(typeof(DataGridModuleModule));
        }

        protected override void InitializeModules()
        {
            // The SCADA, grid and user-group backups are written in this folder.
            Directory.CreateDirectory(Path.GetDirectoryName(ScadaBackupFile));
            // Asked before the modules load; the hub carries the answer to the charts ribbon,
            // which reopens the saved SCADA screen when it is made.
            bool backupChosen = File.Exists(ScadaBackupFile) &&
                MessageBox.Show("Reopen the SCADA screen of the last session?", "DorvaDor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            Container.Resolve<IModuleManager>().LoadModuleCompleted += (s, e) =>
            {
                if (e.ModuleInfo.ModuleName == "CommonModule")
                    Container.Resolve<ICommunicationHub>().BackupChosen = backupChosen;
            };
            base.InitializeModules();
        }
    }
}
