using Unity;
using Unity.Resolution;
using System.Windows;
using System.Windows.Controls;
using DorvaDor.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace DorvaDor
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : MetroWindow
    {
        public Shell(IUnityContainer container)
        {
            InitializeComponent();
            
            // The same coordinator instance goes to both the view model and the application
            // resources.
            dlgCoord = DialogCoordinator.Instance; // need instance to pass to ViewModel            
            // VM - the view model's constructor must have a matching type in order to be
            // resolved by the unity resolver
            DataContext = container.Resolve<ShellViewModel>(new ParameterOverride("dc", dlgCoord));
            // Resources.Add throws if the key already exists, so a second Shell would fail here.
            // Views fetch the same coordinator by this key.
            Application.Current.Resources.Add("DlgCoord", dlgCoord);


        }

        public IDialogCoordinator dlgCoord;

        private void OnDisable(object sender, RoutedEventArgs e)
        {
            simplebtns.IsEnabled = !simplebtns.IsEnabled;
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
