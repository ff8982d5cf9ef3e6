using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows;
using Common;

namespace DataGridModule
{
    /// <summary>
    /// The register grid's state, shared by the grid view and its view model.
    /// </summary>
    public interface IDataGrid
    {
        ObservableCollection<DataGridElement> RegsList { get; set; }
        /// <summary>Registers of protecting groups, kept out of RegsList.</summary>
        ObservableCollection<DataGridElement> ProtectingElement { get; set; }
        ObservableCollection<DeviceGroup> DeviceGroups { get; set; }
        ObservableCollection<UserGroup> UserGroups { get; set; }
        ObservableCollection<GroupState> myGroupState { get; set; }
        /// <summary>The device whose registers are shown.</summary>
        string DevName { get; set; }
        string Mode { get; set; }
        bool Offline { get; set; }
        DeviceFamily OfflineFamily { get; set; }
        bool Imported { get; set; }
        bool Compared { get; set; }
        /// <summary>Live refresh of the refreshing groups, each timer tick.</summary>
        bool Refreshing { get; set; }
        /// <summary>Refresh reads still waiting for their answer.</summary>
        int RefreshedCounter { get; set; }
        /// <summary>Whether the grid holds its share of the port's rate.</summary>
        bool Reserved { get; set; }
        bool WinOpened { get; set; }
        Timer Timer { get; set; }

        /// <summary>Ids of the rows selected in "myDataGrid".</summary>
        List<int> getSelected();
        /// <summary>The saved user groups; none when there is no file.</summary>
        ObservableCollection<UserGroup> loadUserGroups();
        /// <summary>The first element of type T named childName below parent in the visual tree.</summary>
        T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject;
    }
}
