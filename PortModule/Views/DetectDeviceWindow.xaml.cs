using System.Windows;

namespace PortModule.Views
{
    /// <summary>
    /// Detect-device dialog bound to a DetectDeviceNotification; OK sets its Confirmed flag.
    /// </summary>
    public partial class DetectDeviceWindow : Window
    {
        public DetectDeviceWindow()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            ((DetectDeviceNotification)DataContext).Confirmed = true;
            DialogResult = true;
        }
    }
}
