using System.Windows;

namespace PortModule.Views
{
    /// <summary>
    /// Add-port dialog bound to an ICustomNotification; OK sets its Confirmed flag.
    /// </summary>
    public partial class AddPortWindow : Window
    {
        public AddPortWindow()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            ((ICustomNotification)DataContext).Confirmed = true;
            DialogResult = true;
        }
    }
}
