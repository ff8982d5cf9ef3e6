// Stand-in for MahApps.Metro's dialog coordinator (MahApps.Metro.Controls.Dialogs): called members only.
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public interface IDialogCoordinator
    {
        Task ShowMessageAsync(object context, string title, string message);
    }

    /// <summary>Shows messages in a plain message box over the window whose DataContext is the context.</summary>
    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        private static Window OwnerOf(object context)
        {
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == context)
                ?? Application.Current.MainWindow;
        }

        public Task ShowMessageAsync(object context, string title, string message)
        {
            MessageBox.Show(OwnerOf(context), message, title, MessageBoxButton.OK);
            return Task.CompletedTask;
        }
    }
}
