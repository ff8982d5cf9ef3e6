// Stand-in for MahApps.Metro's input dialog: a small modal window with a message and a text box.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro
{
    internal class InputWindow : Window
    {
        private readonly TextBox input = new TextBox { Margin = new Thickness(0, 8, 0, 8) };

        public InputWindow(Window owner, string title, string message)
        {
            Owner = owner;
            Title = title;
            MinWidth = 320;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (s, e) => DialogResult = true;
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            Content = new StackPanel
            {
                Margin = new Thickness(12),
                Children =
                {
                    new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
                    input,
                    new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
                }
            };
            Loaded += (s, e) => input.Focus();
        }

        /// <summary>Shows the window modally; the text on OK, null on Cancel.</summary>
        public string Ask()
        {
            return ShowDialog() == true ? input.Text : null;
        }
    }
}
