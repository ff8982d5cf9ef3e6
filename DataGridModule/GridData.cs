using System.Collections.Generic;
using System.Collections.ObjectModel;
using Common;

namespace DataGridModule
{
    /// <summary>
    /// A register group of the shown device. refresching groups are read each timer tick; for a
    /// grouping group only its sub-groups in subGroupsRefreshing are.
    /// </summary>
    public class DeviceGroup
    {
        public string name;
        /// <summary>The group key the registers hold in Group.</summary>
        public string oldName;
        public bool refresching;
        public List<string> subGroupsRefreshing = new List<string>();

        public static DeviceGroup RegisterGroup2DeviceGroup(RegisterGroupData rgd, string key)
        {
            return new DeviceGroup { name = rgd.name, oldName = key, refresching = rgd.autorefresh };
        }

        /// <summary>One group per key, so a group met again is not listed twice.</summary>
        public override bool Equals(object obj)
        {
            return obj is DeviceGroup other && other.oldName == oldName;
        }

        public override int GetHashCode()
        {
            return oldName == null ? 0 : oldName.GetHashCode();
        }
    }

    /// <summary>
    /// Registers the user put together, saved per device family (the Reg3000 value).
    /// </summary>
    public class UserGroup
    {
        public string Name { get; set; }
        public string Family { get; set; }
        public bool Loaded { get; set; }
        /// <summary>Read with the live groups each timer tick.</summary>
        public bool ZeroRef { get; set; }
        public List<int> Elements { get; set; } = new List<int>();
    }

    /// <summary>
    /// The groups of a device that were expanded, restored when the device is shown again.
    /// </summary>
    public class GroupState
    {
        public string name;
        public int state;
        public ObservableCollection<string> expandedGropus;

        public GroupState(string name, int state, ObservableCollection<string> expandedGropus)
        {
            this.name = name;
            this.state = state;
            this.expandedGropus = expandedGropus;
        }
    }

    /// <summary>What the grid backup file records besides the window state.</summary>
    public class GridBackupData
    {
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// The register address of the row last selected in the grid (hides WPF's Grid in this
    /// namespace).
    /// </summary>
    public static class Grid
    {
        public static int curAdress;
    }
}
