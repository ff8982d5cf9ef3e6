// Stands in for Syncfusion's DockingManager and DocumentContainer: each child is shown as a closable tab pane.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Syncfusion.Windows.Tools.Controls
{
    public class CloseButtonEventArgs : EventArgs
    {
        public CloseButtonEventArgs(object targetItem) { TargetItem = targetItem; }
        public object TargetItem { get; }
    }

    public class WindowClosingEventArgs : CancelEventArgs
    {
        public WindowClosingEventArgs(object targetItem) { TargetItem = targetItem; }
        public object TargetItem { get; }
    }

    public delegate void CloseButtonEventHandler(object sender, CloseButtonEventArgs e);
    public delegate void WindowClosingEventHandler(object sender, WindowClosingEventArgs e);

    /// <summary>The tab area holding the panes.</summary>
    public class DocumentContainer : TabControl
    {
    }

    /// <summary>
    /// Shows each element of Children as a tab of its DocContainer. The tab's close button raises
    /// CloseButtonClick, its context menu's Close raises WindowClosing (which may cancel); the pane
    /// goes away afterwards unless a handler already removed it from Children.
    /// </summary>
    [ContentProperty("Children")]
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty ActiveWindowProperty = DependencyProperty.Register("ActiveWindow", typeof(FrameworkElement), typeof(DockingManager),
            new PropertyMetadata(null, OnActiveWindowChanged));

        private bool initPending;

        public DockingManager()
        {
            Children = new ObservableCollection<UIElement>();
            Children.CollectionChanged += (s, e) => { if (!initPending) SyncPanes(); };
            DocContainer = new DocumentContainer();
            DocContainer.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == DocContainer)
                    ActiveWindow = (DocContainer.SelectedItem as TabItem)?.Content as FrameworkElement;
            };
            Content = DocContainer;
        }

        public ObservableCollection<UIElement> Children { get; }

        public DocumentContainer DocContainer { get; }

        public FrameworkElement ActiveWindow
        {
            get { return (FrameworkElement)GetValue(ActiveWindowProperty); }
            set { SetValue(ActiveWindowProperty, value); }
        }

        public event CloseButtonEventHandler CloseButtonClick;
        public event WindowClosingEventHandler WindowClosing;
        public event PropertyChangedCallback ActiveWindowChanged;

        // Children changes between BeginInit and EndInit are shown as one batch at EndInit.
        public override void BeginInit()
        {
            base.BeginInit();
            initPending = true;
        }

        public override void EndInit()
        {
            base.EndInit();
            initPending = false;
            SyncPanes();
        }

        private void SyncPanes()
        {
            foreach (TabItem gone in DocContainer.Items.Cast<TabItem>().Where(t => !Children.Contains(t.Content as UIElement)).ToList())
            {
                DocContainer.Items.Remove(gone);
                gone.Content = null;
            }
            foreach (UIElement child in Children)
            {
                if (!DocContainer.Items.Cast<TabItem>().Any(t => t.Content == child))
                    DocContainer.Items.Add(MakePane(child));
            }
        }

        /// <summary>
        /// Every child becomes a document tab whatever its DockingManager.State, and the Header
        /// attached property is not read. Syncfusion docks, floats or tabs children by State and
        /// captions them with Header.
        /// </summary>
        private TabItem MakePane(UIElement child)
        {
            // The pane's title is the view's name.
            var title = new ContentControl { Content = (child as FrameworkElement)?.Name, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) };
            var close = new Button { Content = "×", ToolTip = "Close", Padding = new Thickness(3, 0, 3, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            close.Click += (s, e) => ClosePane(child, false);
            var closeItem = new MenuItem { Header = "Close" };
            closeItem.Click += (s, e) => ClosePane(child, true);
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);
            return new TabItem { Header = header, Content = child, ContextMenu = new ContextMenu { Items = { closeItem } } };
        }

        private void ClosePane(UIElement child, bool fromMenu)
        {
            if (fromMenu)
            {
                var args = new WindowClosingEventArgs(child);
                WindowClosing?.Invoke(this, args);
                if (args.Cancel)
                    return;
            }
            else
                CloseButtonClick?.Invoke(this, new CloseButtonEventArgs(child));
            Children.Remove(child);
        }

        private static void OnActiveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d;
            TabItem pane = manager.DocContainer.Items.Cast<TabItem>().FirstOrDefault(t => t.Content == e.NewValue);
            if (pane != null)
                manager.DocContainer.SelectedItem = pane;
            manager.ActiveWindowChanged?.Invoke(d, e);
        }
    }
}
