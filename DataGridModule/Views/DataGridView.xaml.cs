using System;
using System.Windows.Controls;
using DataGridModule.ViewModels;
using Unity;

namespace DataGridModule.Views
{
    /// <summary>
    /// The register grid. Its view model is internal, so it comes from the container here.
    /// </summary>
    public partial class DataGridView : UserControl
    {
        private bool devicesLoaded;

        public DataGridView(IUnityContainer container)
        {
            InitializeComponent();
            var vm = container.Resolve<IPViewModel>();
            DataContext = vm;
            // Devices known by now are listed; the first one is picked on the first showing only,
            // so coming back to the tab keeps the chosen device.
            Loaded += (s, e) =>
            {
                vm.Dg.WinOpened = true;
                devicesCombo.Items.Refresh();
                if (!devicesLoaded)
                {
                    devicesLoaded = true;
                    vm.LoadDevices();
                }
            };
            Unloaded += (s, e) => vm.Dg.WinOpened = false;
        }

        /// <summary>The hub's device list is no live collection: devices added since are listed on opening.</summary>
        private void DevicesDropDownOpened(object sender, EventArgs e)
        {
            devicesCombo.Items.Refresh();
        }
    }
}
