using PortModule.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Unity;
using Unity.Resolution;
using MahApps.Metro.Controls.Dialogs;

namespace PortModule.Views
{
    /// <summary>
    /// Logika interakcji dla klasy PortsView.xaml
    /// </summary>
    public partial class PortsView : UserControl
    {
        public PortsView(IUnityContainer container)
        {
            InitializeComponent();
            // Same "dc" override as the ribbon view, so both view models get the shared
            // DialogCoordinator.
            this.DataContext = container.Resolve<PortsViewModel>(new ParameterOverride("dc", DialogCoordinator.Instance));
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) 
        {
             // The port list is rescanned each time the label's tooltip is about to open. Loaded
             // fires again after each unload, so the handler is first taken off.
             portLabel.ToolTipOpening -= OnTtOpen;
             portLabel.ToolTipOpening += OnTtOpen;
        }
        private void OnTtOpen(object sender, ToolTipEventArgs e) {
            ((PortsViewModel)this.DataContext).scanSysComPorts();
        }
    }
}
