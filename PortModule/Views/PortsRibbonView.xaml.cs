/*
 * A ribbon tab that loads its XAML and binds to a PortsRibbonViewModel resolved from Unity, with
 * the constructor parameter named dc overridden by MahApps' shared DialogCoordinator instance.
 */
using Unity;
using Unity.Resolution;
using Syncfusion.Windows.Tools.Controls;
using PortModule.ViewModels;
using MahApps.Metro.Controls.Dialogs;

namespace PortModule.Views
{
    /// <summary>
    /// Logika interakcji dla klasy PortsRibbonView.xaml
    /// </summary>
    public partial class PortsRibbonView : RibbonTab
    {
        public PortsRibbonView(IUnityContainer container)
        {
            InitializeComponent();
            this.DataContext = container.Resolve<PortsRibbonViewModel>(new ParameterOverride("dc", DialogCoordinator.Instance));

        }

    }
}
