using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;

namespace DataGridModule
{
    /// <summary>
    /// One grid row: a device register with its read value, the value to write and its check box.
    /// </summary>
    public class DataGridElement : DeviceRegister, INotifyPropertyChanged
    {
        private bool checkedBox;
        private string curValue = "";
        private string newValue = "";
        private string displayGroup;
        private string dynamicParType;
        private List<string> elemList;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Checked rows are written.</summary>
        public bool CheckedBox { get => checkedBox; set { checkedBox = value; OnPropertyChanged("CheckedBox"); } }
        /// <summary>The value last read, scaled, or the shown name for enum registers.</summary>
        public string CurValue { get => curValue; set { curValue = value; OnPropertyChanged("CurValue"); } }
        /// <summary>The value typed or chosen to write; "" when nothing is pending.</summary>
        public string NewValue { get => newValue; set { newValue = value; OnPropertyChanged("NewValue"); } }
        /// <summary>The group name the grid groups by.</summary>
        public string DisplayGroup { get => displayGroup; set { displayGroup = value; OnPropertyChanged("DisplayGroup"); } }
        /// <summary>Domain of a dependent register, chosen by its parent's value ("std" for a number).</summary>
        public string DynamicParType { get => dynamicParType; set { dynamicParType = value; OnPropertyChanged("DynamicParType"); } }
        /// <summary>Names offered by the drop-down of an enum register.</summary>
        public List<string> ElemList { get => elemList; set { elemList = value; OnPropertyChanged("ElemList"); } }

        /// <summary>
        /// Copies the register through its fields, since the MinVal/MaxVal/DefaultVal setters would
        /// scale the already scaled values again. The row is shown under its group key until a
        /// group name is given.
        /// </summary>
        public static DataGridElement DeviceRegister2Element(DeviceRegister dr)
        {
            var dge = new DataGridElement
            {
                id = dr.id, group = dr.group, par = dr.par, parName = dr.parName, parDescription = dr.parDescription,
                minVal = dr.minVal, maxVal = dr.maxVal, minVal46 = dr.minVal46, maxVal46 = dr.maxVal46,
                accType = dr.accType, parType = dr.parType, extendedParType = dr.extendedParType,
                defaultVal = dr.defaultVal, dotPlace = dr.dotPlace, unitsSI = dr.unitsSI, isSigned = dr.isSigned,
                inRunningMod = dr.inRunningMod, has46Range = dr.has46Range, nonStdDomain = dr.nonStdDomain,
                nonStdDomainExt = dr.nonStdDomainExt, isDynamic = dr.isDynamic, dynSubMap = dr.dynSubMap,
                subGroupName = dr.subGroupName
            };
            dge.displayGroup = dr.group;
            if (dr.nonStdDomain != null)
            {
                dge.elemList = dr.nonStdDomain.Concat(dr.nonStdDomainExt ?? new List<DevRegEnumPair>()).Select(x => x.name).ToList();
            }
            return dge;
        }
    }
}
