// Stand-in for MahApps.Metro's dialog coordinator (MahApps.Metro.Controls.Dialogs): called members only.
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Canceled,
        Affirmative
    }

    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message);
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

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message)
        {
            MessageBoxResult result = MessageBox.Show(OwnerOf(context), message, title, MessageBoxButton.OK);
            return Task.FromResult(result == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Canceled);
        }
    }
}
