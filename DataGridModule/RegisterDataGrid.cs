/*
 * Holds the grid state that the view and its view model share, and provides three helpers. Of the
 * properties, only RegsList, Mode, Refreshing and RefreshedCounter notify bindings. getSelected
 * walks the main window's visual tree through FindChild to reach the grid control and turns its
 * selected rows into register ids, and loadUserGroups reads the saved user groups back from XML.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Common;
using Prism.Mvvm;
using Syncfusion.UI.Xaml.Grid;

namespace DataGridModule
{
    /// <summary>
    /// The one IDataGrid (a container singleton). Raises PropertyChanged for what the view shows.
    /// </summary>
    public class RegisterDataGrid : BindableBase, IDataGrid
    {
        /// <summary>
        /// Rooted at the current drive, in the folder the bootstrapper creates at startup; the file
        /// must hold an XML-serialized ObservableCollection of UserGroup.
        /// </summary>
        private const string UserGroupsFile = "\\lanbedex\\UserGroups.xml";

        private ObservableCollection<DataGridElement> regsList = new ObservableCollection<DataGridElement>();
        private string mode;
        private bool refreshing;
        private int refreshedCounter;

        /// <summary>
        /// SetProperty raises PropertyChanged only when a different value is assigned, so setting
        /// the same collection again does not rebind the grid; the auto-properties below raise
        /// nothing when replaced.
        /// </summary>
        public ObservableCollection<DataGridElement> RegsList { get => regsList; set => SetProperty(ref regsList, value); }
        public ObservableCollection<DataGridElement> ProtectingElement { get; set; } = new ObservableCollection<DataGridElement>();
        public ObservableCollection<DeviceGroup> DeviceGroups { get; set; } = new ObservableCollection<DeviceGroup>();
        public ObservableCollection<UserGroup> UserGroups { get; set; } = new ObservableCollection<UserGroup>();
        public ObservableCollection<GroupState> myGroupState { get; set; } = new ObservableCollection<GroupState>();
        public string DevName { get; set; }
        public string Mode { get => mode; set => SetProperty(ref mode, value); }
        public bool Offline { get; set; }
        public DeviceFamily OfflineFamily { get; set; }
        public bool Imported { get; set; }
        public bool Compared { get; set; }
        public bool Refreshing { get => refreshing; set => SetProperty(ref refreshing, value); }
        public int RefreshedCounter { get => refreshedCounter; set => SetProperty(ref refreshedCounter, value); }
        public bool Reserved { get; set; }
        public bool WinOpened { get; set; }
        public Timer Timer { get; set; }

        public List<int> getSelected()
        {
            // Touches the main window and its visual tree, so this must run on the UI thread while
            // the grid view is loaded.
            var grid = FindChild<SfDataGrid>(Application.Current.MainWindow, "myDataGrid");
            return grid.SelectedItems.OfType<DataGridElement>().Select(x => x.Id).ToList();
        }

        public ObservableCollection<UserGroup> loadUserGroups()
        {
            // With no file yet, the result is an empty collection rather than null.
            if (!File.Exists(UserGroupsFile))
            {
                return new ObservableCollection<UserGroup>();
            }
            using (var fs = new FileStream(UserGroupsFile, FileMode.Open))
            {
                return (ObservableCollection<UserGroup>)new XmlSerializer(typeof(ObservableCollection<UserGroup>)).Deserialize(fs);
            }
        }

        public T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            // Depth-first, testing each child before its own children: with a grid "x" under the
            // first panel and another under the second, the first panel's grid is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // A T that is not a FrameworkElement has no Name here, so it matches only when
                // childName is null.
                if (child is T found && (child as FrameworkElement)?.Name == childName)
                {
                    return found;
                }
                var inner = FindChild<T>(child, childName);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }
    }
}
