/*
 * Ribbon tab code-behind that loads its XAML, then resolves its view model from Unity, passing the
 * MahApps dialog coordinator as the constructor argument named dc.
 */
using Unity;
using Unity.Resolution;
using MahApps.Metro.Controls.Dialogs;
using PortModule.ViewModels;
using Syncfusion.Windows.Tools.Controls;
using System.CodeDom.Compiler;
using System.Windows;

namespace PortModule.Views
{
    /// <summary>
    /// Interaction logic for ChartsRibbonView.xaml
    /// </summary>
    public partial class ChartsRibbonView : RibbonTab
    {
        public ChartsRibbonView(IUnityContainer container)
        {
            InitializeComponent();

            DataContext = container.Resolve<ChartsRibbonViewModel>(new ParameterOverride("dc", DialogCoordinator.Instance));
        }
    }
}
