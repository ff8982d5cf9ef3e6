using System;
using System.Windows;
using log4net.Config;

namespace DorvaDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// Entry point for the application
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Configure log4net from App.config
                XmlConfigurator.Configure();

                // log4net is configured first, so logging is ready before the bootstrapper runs.
                base.OnStartup(e);
                // Starts up the application
                Bootstrapper boot = new Bootstrapper();
                boot.Run();
            }
            catch (Exception ex)
            {
                Exception rootException = ex.GetRootException();
                // Shows the outer message, then the root exception's message after a separator.
                MessageBox.Show(ex.Message + "^^^^^\r\n" + rootException.Message, "Error during application startup", MessageBoxButton.OK, MessageBoxImage.Error);
                // With no window shown there is nothing left to close, so the program ends here.
                if (MainWindow == null || !MainWindow.IsVisible)
                    Shutdown();
            }
        }
    }
}
