/*
 * Shows a connected device's registers in a grid, reads them from the device and writes them back,
 * working through a communication hub and an injected IDataGrid that holds the rows, groups, mode
 * flags and refresh timer. Choosing a device, through DeviceSelectedItems or LoadDevices, first
 * enables or disables controls by device family. It then calls ReadDeviceRegisters, which rebuilds
 * RegsList and DeviceGroups from the device's register definitions, reserves port capacity and
 * starts dg.Timer, whose ticks drive ZeroGroupRefresh. Read and write orders go out as MsgData
 * through ExecSingleOperation. Their answers return through the ModbusEvent subscription into
 * OnModbusAnswer, which turns raw values into text with rawToText and reapplies the domains of
 * dependent rows. An offline grid is edited in place without sending anything, and a separate
 * timer writes a small XML backup every 20 seconds.
 */
using Common;
using Prism.Commands;
using Prism.Events;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace DataGridModule.ViewModels
{
    /// <summary>
    /// Most state lives on the injected IDataGrid rather than in this class, so these methods read
    /// and change dg's lists and flags (Offline, Imported, Refreshing, Reserved, DevName), and
    /// other code holding the same IDataGrid sees those changes.
    /// </summary>
    internal class IPViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the random integer passed as the fourth MsgData argument in each order this
        /// class builds; it is created once in the constructor.
        /// </summary>
        private Random rnd;

        /// <summary>
        /// Ch and _ch are the same hub; the property setter stores the value without raising a
        /// change notice.
        /// </summary>
        private ICommunicationHub _ch;
        public ICommand ReadRegCommand { get; private set; }
        private IEventAggregator _ea;
        public ICommunicationHub Ch
        {
            get
            {
                return _ch;
            }
            set
            {
                _ch = value;
            }
        }

        /// <summary>
        /// Created by SetTimer in the constructor; it raises OnBackupTimedEvent every 20 seconds
        /// for the whole life of this object.
        /// </summary>
        private Timer backupTimer;
        /// <summary>
        /// Shared grid state that the constructor receives; the Dg setter replaces it and raises a
        /// change notice, while the constructor assigns the field directly.
        /// </summary>
        private IDataGrid dg;
        public IDataGrid Dg
        {
            get
            {
                return dg;
            }
            set
            {
                dg = value;
                this.OnPropertyChanged("Dg");
            }
        }

        /// <summary>
        /// Bound in the constructor to ReadDeviceRegisters, RefreshDeviceRegisters and
        /// WriteDeviceRegisters, in that order.
        /// </summary>
        public ICommand ReadDeviceRegistersCommand { get; private set; }
        public ICommand RefreshDeviceRegistersCommand { get; private set; }
        public ICommand WriteDeviceRegistersCommand { get; private set; }
        private int readRegAddr;
        /// <summary>
        /// The setter stores the address without raising a change notice, so a binding will not see
        /// later changes made from code.
        /// </summary>
        public int ReadRegAddr
        {
            get
            {
                return readRegAddr;
            }
            set
            {
                readRegAddr = value;
            }
        }

        private int writeRegValue;
        public int WriteRegValue
        {
            get
            {
                return writeRegValue;
            }
            set
            {
                writeRegValue = value;
                this.OnPropertyChanged("WriteRegValue");
            }
        }

        /// <summary>
        /// Write orders the hub has accepted and not yet answered. WriteDeviceRegisters replaces
        /// the list at the start of each online write, and OnModbusAnswer removes each "DataGrid_W"
        /// answer from it.
        /// </summary>
        private List<MsgData> toSend;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the calling thread with the name given; when no handler is
        /// attached, nothing happens.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        private int progressBarValue;

        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set
            {
                progressBarValue = value;
                OnPropertyChanged("ProgressBarValue");
            }
        }

        private int progressBarMax;
        public int ProgressBarMax
        {
            get { return progressBarMax; }
            set
            {
                progressBarMax = value;
                OnPropertyChanged("ProgressBarMax");
            }
        }

        /// <summary>
        /// Selects the first known device after a 100 ms pause. It sets the backing field and
        /// raises the notice itself, then repeats the setter's control updates and register read,
        /// so the setter's work is not run twice.
        /// </summary>
        public async void LoadDevices()
        {
            await Task.Delay(100);
            // With no devices, or a null first key, nothing is selected and no read happens.
            if (Ch.Devices.Keys.Any() && Ch.Devices.Keys.First() != null)
            {
                deviceSelectedItems = Ch.Devices.Keys.First();
                OnPropertyChanged("DeviceSelectedItems");

                // The controls are found by name in the main window, so these names must match the
                // ones declared in the view.
                var logButton = dg.FindChild<Syncfusion.Windows.Tools.Controls.ButtonAdv>(Application.Current.MainWindow, "Login");
                var faultCheckBox = dg.FindChild<CheckBox>(Application.Current.MainWindow, "faultCheckBox");
                var PCHCheckBox = dg.FindChild<CheckBox>(Application.Current.MainWindow, "PCHCheckBox");

                EnablingLogButton(logButton);
                EnablingCheckedBox(PCHCheckBox, faultCheckBox);

                ReadDeviceRegisters();
            }
        }



        private string deviceSelectedItems;
        /// <summary>
        /// Selecting a device updates the Login button and both check boxes for the new value, and
        /// reads registers only when the value is not null. The setter raises no change notice of
        /// its own.
        /// </summary>
        public string DeviceSelectedItems
        {
            get
            {
                return deviceSelectedItems;
            }
            set
            {
                deviceSelectedItems = value;
                var logButton = dg.FindChild<Syncfusion.Windows.Tools.Controls.ButtonAdv>(Application.Current.MainWindow, "Login");
                var faultCheckBox = dg.FindChild<CheckBox>(Application.Current.MainWindow, "faultCheckBox");
                var PCHCheckBox = dg.FindChild<CheckBox>(Application.Current.MainWindow, "PCHCheckBox");

                EnablingLogButton(logButton);
                EnablingCheckedBox(PCHCheckBox, faultCheckBox);
                if (deviceSelectedItems != null)
                {
                    ReadDeviceRegisters();
                }

            }
        }

        /// <summary>
        /// The Login button is enabled only for the families Orion, Sirius, OrionK00, A03K_W and
        /// AvantK00; every other family disables it.
        /// </summary>
        private void EnablingLogButton(Syncfusion.Windows.Tools.Controls.ButtonAdv logButton)
        {
            DeviceData dev = Ch.Devices[DeviceSelectedItems];

            if (dev.DevFamily == DeviceFamily.Orion ||
                        dev.DevFamily == DeviceFamily.Sirius ||
                        dev.DevFamily == DeviceFamily.OrionK00 ||
                        dev.DevFamily == DeviceFamily.A03K_W ||
                        dev.DevFamily == DeviceFamily.AvantK00)
            {
                logButton.IsEnabled = true;
            }
            else
            {
                logButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Both check boxes are enabled for Avant, Sirius and Orion. For any other family they are
        /// first unchecked and then disabled, so no tick stays set on a box the user can no longer
        /// change.
        /// </summary>
        private void EnablingCheckedBox(CheckBox PCHCheckBox, CheckBox faultCheckBox)
        {
            DeviceData dev = Ch.Devices[DeviceSelectedItems];

            if (dev.DevFamily == DeviceFamily.Avant ||
                        dev.DevFamily == DeviceFamily.Sirius ||
                        dev.DevFamily == DeviceFamily.Orion)
            {

                faultCheckBox.IsEnabled = true;
                PCHCheckBox.IsEnabled = true;
            }
            else
            {
                faultCheckBox.IsChecked = false;
                PCHCheckBox.IsChecked = false;
                faultCheckBox.IsEnabled = false;
                PCHCheckBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Works in one of three modes. Online (neither imported nor offline) it validates the
        /// checked rows and queues one write order for each. Offline it validates and applies the
        /// values to the rows locally. Imported but not offline, it refuses with CannotWriteFile.
        /// </summary>
        private void WriteDeviceRegisters()
        {
            if (dg.Imported == false && dg.Offline == false)
            {
                // dg.DevName is the device the grid was last read from, not necessarily the one
                // now chosen in DeviceSelectedItems.
                var dev = Ch.Devices[dg.DevName];

                if (dev != null)
                {
                    var port = Ch.Ports[dev.PortName];

                    if (port.IsOpen == true)
                    {
                        // A new list for each online write, so orders from an earlier write that
                        // were never answered are dropped here.
                        toSend = new List<MsgData>();
                        var l = dg.RegsList.Where(x => x.CheckedBox);
                        // Count() runs the Where query over RegsList again; an empty selection
                        // ends with NothingWrite and sends nothing.
                        if (l.Count() > 0)
                        {
                            // checkElementList drops invalid rows and rewrites each enum row's
                            // NewValue from a name to its number, so from here on every NewValue
                            // is expected to be numeric text.
                            var checkedList = checkElementList(l);
                            string nm = dev.DeviceName;
                            // Writes are sent only while the port's allocated load is below 80
                            // percent; otherwise CommErrorAgain is shown and nothing is sent.
                            if (port.AllocatedPortCPSPercent < 0.8)
                            {
                                foreach (DataGridElement dge in checkedList)
                                {
                                    // Scales the decimal text to the raw register integer. With
                                    // DotPlace 2, "12.34" becomes 1234; with DotPlace 0 the factor
                                    // is 1. The product is rounded, so a float error such as
                                    // 1.15 * 100 = 114.99... still gives 115.
                                    float k = dge.DotPlace != 0 ? (float)Math.Pow(10, dge.DotPlace) : 1;
                                    // Double.Parse uses the current culture, so the decimal
                                    // separator the user types must match it.
                                    double v = Double.Parse(dge.NewValue);

                                    var usv = (ushort)Math.Round(k * v);

                                    // The caller id "DataGrid_W" is what the constructor's
                                    // subscription filter and OnModbusAnswer match on. Each order
                                    // writes one register at address dge.Id with value usv.
                                    MsgData msg = new MsgData(nm,
                                        "DataGrid_W",
                                        CommOperType.Write,
                                        rnd.Next(),
                                        (ushort)dge.Id,
                                        1,
                                        0, false, usv);
                                    // The first order the hub refuses stops the loop. Orders
                                    // already accepted stay queued and in toSend, and the rest are
                                    // never sent.
                                    var res = this.Ch.ExecSingleOperation(msg);

                                    if (res != TransmissionResult.Successful)
                                    {
                                        Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                        return;
                                    }
                                    toSend.Add(msg);
                                }
                            }
                            else
                            {
                                Ch.ShowNotification(NotifType.Warning, Properties.Resources.CommErrorAgain);
                                return;
                            }
                        }
                        else
                        {
                            Ch.ShowNotification(NotifType.Info, Properties.Resources.NothingWrite);
                            return;
                        }
                    }
                    else
                    {
                        Ch.ShowNotification(NotifType.Info, Properties.Resources.DevicePortReady);
                        return;
                    }
                }
                else
                {
                    Ch.ShowNotification(NotifType.Error, Properties.Resources.DeviceSelected);
                    // A missing device entry also empties the grid so no rows are shown for it.
                    dg.RegsList.Clear();
                    return;
                }
            }
            else if (dg.Offline)
            {
                // Offline rows skip checkElementList and are checked below by type, row by row, so
                // one bad row does not stop the others.
                var l = dg.RegsList.Where(x => x.CheckedBox);
                if (l.Count() > 0)
                {
                    foreach (DataGridElement dge in l)
                    {
                        try
                        {
                            // A plain numeric row must lie within minVal..maxVal. A rejected row
                            // stays checked with its NewValue kept, so the user can correct it.
                            if (dge.parType == "std")
                            {
                                double val = Double.Parse(dge.NewValue);
                                if (val > dge.maxVal || val < dge.minVal)
                                {
                                    Ch.ShowNotification(NotifType.Warning, "Validation failed.");
                                    continue;
                                }
                                else
                                {
                                    // Accepting a row moves NewValue into CurValue, clears
                                    // NewValue and the tick, then redraws the visible row.
                                    dge.CheckedBox = false;
                                    dge.CurValue = dge.NewValue;
                                    dge.NewValue = "";
                                    rowUpdate(dge);
                                }
                            }
                            else if (dge.DynamicParType == "std")
                            {
                                // Match looks for a number anywhere in the text, so text such as
                                // "5x" passes this test and is then rejected by Double.Parse's
                                // FormatException below.
                                Regex isNumberRegEx = new Regex(@"-?\d+(?:\.\d+)?");
                                if (!(isNumberRegEx.Match(dge.NewValue).Success))
                                {
                                    Ch.ShowNotification(NotifType.Warning, "Validation failed.");
                                    continue;
                                }
                                else
                                {
                                    try
                                    {
                                        double val = Double.Parse(dge.NewValue);
                                        // A dependent row's ParType holds its parent's Id as text,
                                        // and the parent's CurValue names the domain pair in
                                        // effect; First throws if either is missing, which the
                                        // outer catch reports.
                                        DataGridElement superelem = dg.RegsList.First(x => x.Id.ToString() == dge.ParType);
                                        DevRegEnumPair parentPair = superelem.NonStdDomain.First(x => x.name == superelem.CurValue);

                                        // The offset from the parent selects the entry: a parent
                                        // with id 200 and a dependent with id 202 give index 2, so
                                        // dynmapEntries[1] supplies the limits.
                                        int index = dge.id - superelem.id;


                                        int max = parentPair.dynmapEntries[index - 1].stdDomainMax;
                                        int min = parentPair.dynmapEntries[index - 1].stdDomainMin;

                                        if (val > max || val < min)
                                        {
                                            Ch.ShowNotification(NotifType.Warning, "Validation failed.");
                                            continue;
                                        }
                                        else
                                        {
                                            dge.CheckedBox = false;
                                            dge.CurValue = dge.NewValue;
                                            dge.NewValue = "";
                                            rowUpdate(dge);
                                        }
                                    }
                                    catch (FormatException e)
                                    {
                                        Ch.ShowNotification(NotifType.Warning, "Validation failed.");
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // Enum rows are accepted offline without checking their name
                                // against a domain.
                                dge.CheckedBox = false;
                                dge.CurValue = dge.NewValue;
                                dge.NewValue = "";
                                rowUpdate(dge);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other exception from this row, such as a failed lookup, is
                            // reported the same way and the loop goes on to the next row.
                            Ch.ShowNotification(NotifType.Warning, "Validation failed.");
                        }

                    }
                }
                else
                {
                    // Unlike the online branch, this message is a literal string rather than a
                    // resource.
                    Ch.ShowNotification(NotifType.Warning, "Nothing to write");
                    return;
                }
            }
            else
            {
                // Reached when the grid was imported from a file and is not offline.
                Ch.ShowNotification(NotifType.Error, Properties.Resources.CannotWriteFile);
            }
        }

        private string operationResult;
        public string OperationResult
        {
            get
            {
                return operationResult;
            }
            set
            {
                operationResult = value;
                this.OnPropertyChanged("OperationResult");
            }
        }
        /// <summary>
        /// Returns a new collection holding only the rows that pass, in their original order. As a
        /// side effect it replaces an enum row's NewValue with its numeric value, and it reports
        /// all dropped rows in one notice at the end: with 5 checked rows and 2 rejected, it shows
        /// "Validation failed for 2 elements."
        /// </summary>
        private ObservableCollection<DataGridElement> checkElementList(IEnumerable<DataGridElement> list)
        {
            bool fault;
            ObservableCollection<DataGridElement> newList = new ObservableCollection<DataGridElement>();
            foreach (DataGridElement dge in list)
            {
                fault = false;
                // Read-only rows are dropped with no notice of their own; they are counted only in
                // the final notice.
                if (dge.AccType == AccessType.ReadOnly)
                {
                    fault = true;
                }
                else if (dge.ParType != "std" && dge.DynamicParType != "std")
                {
                    // Fixed enum rows translate the name through getElements, which returns -1
                    // when the name is in neither NonStdDomain nor NonStdDomainExt.
                    if (!dge.isDynamic)
                    {
                        int x = getElements(dge, dge.NewValue);
                        if (x == -1)
                        {
                            Ch.ShowNotification(NotifType.Error, "Cannot write!");
                            fault = true;
                        }
                        else
                            dge.NewValue = x.ToString();
                    }
                    else
                    {
                        // Dynamic enum names are looked up in the offline family's domain when
                        // offline, and in the device family's domain otherwise.
                        // A name not in that domain rejects the element.
                        DevRegEnumPair v;
                        if (dg.Offline)
                        {
                            v = Ch.getDomain(dg.OfflineFamily, dge.DynamicParType).FirstOrDefault(x => x.name == dge.NewValue);
                        }
                        else
                        {
                            var dev = Ch.Devices[dg.DevName];
                            v = Ch.getDomain(dev.DevFamily, dge.DynamicParType).FirstOrDefault(x => x.name == dge.NewValue);
                        }
                        if (v == null)
                            fault = true;
                        else
                            dge.NewValue = v.val.ToString();
                    }
                }
                else
                {
                    // A plain numeric row is parsed, rounded to DotPlace digits and checked
                    // against MinVal..MaxVal; with DotPlace 1, "12.34" is checked as 12.3.
                    if (dge.ParType == "std")
                    {
                        Regex isNumberRegEx = new Regex(@"-?\d+(?:\.\d+)?");
                        if (!(isNumberRegEx.Match(dge.NewValue).Success))
                        {
                            fault = true;
                        }
                        else
                        {
                            try
                            {
                                float t = (float)Math.Round(float.Parse(dge.NewValue), dge.DotPlace);
                                if (t > dge.MaxVal || t < dge.minVal)
                                {
                                    fault = true;
                                }
                            }
                            catch (FormatException e)
                            {
                                // Only FormatException is caught here; any other exception from
                                // parsing leaves this method and the write.
                                Ch.ShowNotification(NotifType.Info, "Format error.");
                                fault = true;
                            }
                        }
                    }
                    else if (dge.DynamicParType == "std")
                    {
                        // A dependent numeric row takes its limits from the parent's current
                        // dynmapEntries entry, found by the same Id offset as in the offline
                        // branch of WriteDeviceRegisters.
                        Regex isNumberRegEx = new Regex(@"-?\d+(?:\.\d+)?");
                        if (!(isNumberRegEx.Match(dge.NewValue).Success))
                        {
                            fault = true;
                        }
                        else
                        {
                            try
                            {
                                double val = Double.Parse(dge.NewValue);
                                DataGridElement superelem = dg.RegsList.First(x => x.Id.ToString() == dge.ParType);
                                DevRegEnumPair parentPair = superelem.NonStdDomain.First(x => x.name == superelem.CurValue);

                                int index = dge.id - superelem.id;


                                int max = parentPair.dynmapEntries[index - 1].stdDomainMax;
                                int min = parentPair.dynmapEntries[index - 1].stdDomainMin;

                                if (val > max || val < min)
                                {
                                    fault = true;

                                }

                            }
                            catch (FormatException e)
                            {
                                // Only FormatException is caught; an exception from First or from
                                // the entry lookup leaves checkElementList and ends the whole
                                // write.
                                Ch.ShowNotification(NotifType.Info, "Format error.");
                                fault = true;
                            }

                        }
                    }
                }
                if (!(fault))
                {
                    newList.Add(dge);
                }
            }
            // Both counts enumerate again; since this method changes no CheckedBox, the difference
            // is exactly the number of rows rejected above.
            if (list.Count() != newList.Count())
            {

                int count = list.Count() - newList.Count();
                Ch.ShowNotification(NotifType.Warning, "Validation failed for " + count.ToString() + " elements.");
            }
            return newList;
        }

        /// <summary>
        /// Queues one single-register read with caller id "DataGrid_REF" for each selected row id.
        /// It works only online, and it returns on the first refusal or failed check.
        /// </summary>
        private void RefreshDeviceRegisters()
        {
            if (dg.Imported == false && dg.Offline == false)
            {

                var dev = Ch.Devices[dg.DevName];

                if (dev != null)
                {
                    var port = Ch.Ports[dev.PortName];

                    if (port.IsOpen == true)
                    {
                        List<int> sel = dg.getSelected();
                        // RefreshedCounter is set to the selection size before any order is sent;
                        // OnModbusAnswer decrements it once for each "DataGrid_REF" answer.
                        dg.RefreshedCounter = sel.Count();
                        if (sel.Count() > 0)
                        {
                            string nm = dev.DeviceName;

                            // Each read is budgeted as two queue slots plus five spare: with 10
                            // rows selected, 25 must be below OutputQSize, or
                            // ManyElementsSelectLess is shown and nothing is sent.
                            if (((2 * sel.Count()) + 5) < port.OutputQSize)
                            {
                                if (port.AllocatedPortCPSPercent < 0.8)
                                {
                                    foreach (int elId in sel)
                                    {
                                        var msg = new MsgData(nm,
                                        "DataGrid_REF",
                                        CommOperType.Read,
                                        rnd.Next(),
                                        (ushort)elId,
                                        1, 0, false, 0);
                                        var res = this.Ch.ExecSingleOperation(msg);

                                        if (res != TransmissionResult.Successful)
                                        {
                                            // Reads already accepted before the refusal stay
                                            // queued and will still be answered.
                                            Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    Ch.ShowNotification(NotifType.Warning, Properties.Resources.CommErrorAgain);
                                    return;
                                }
                            }
                            else
                            {
                                Ch.ShowNotification(NotifType.Warning, Properties.Resources.ManyElementsSelectLess);
                                return;
                            }
                        }
                        else
                        {
                            Ch.ShowNotification(NotifType.Warning, Properties.Resources.NothingRefresh);
                            return;
                        }
                    }
                    else
                    {
                        Ch.ShowNotification(NotifType.Info, Properties.Resources.DevicePortReady);
                        return;
                    }
                }
                else
                {
                    Ch.ShowNotification(NotifType.Error, Properties.Resources.DeviceSelected);
                    dg.RegsList.Clear();
                    return;
                }
            }
            else
            {
                Ch.ShowNotification(NotifType.Error, Properties.Resources.CannotRefreshFile);
            }
        }

        /// <summary>
        /// Backing field of SelItem; the constructor sets it to null.
        /// </summary>
        private System.Nullable<int> selItem;

        /// <summary>
        /// Rebuilds the grid for DeviceSelectedItems. It saves the previous device's layout and
        /// frees its reservation, reserves port capacity, reloads groups and rows from the device's
        /// definitions, re-adds loaded user groups, marks the grid online and restores expanded
        /// groups. It then starts dg.Timer. A NullReferenceException anywhere in this work clears
        /// the rows and shows DeviceSelected.
        /// </summary>
        public void ReadDeviceRegisters()
        {
            if (DeviceSelectedItems != null)
            {
                var dev = Ch.Devices[DeviceSelectedItems];


                if (dev != null)
                {
                    var port = Ch.Ports[dev.PortName];
                    // Set before the port check, so the backup XML names the last device chosen
                    // even when its port is closed.
                    GridBackup.DeviceName = dev.DeviceName;
                    if (port.IsOpen)
                    {
                        try
                        {

                            if (dg.RegsList.Count() > 0)
                            {
                                // dg.DevName still holds the previous device here (it is updated
                                // further down), so the layout saved and the capacity freed are
                                // those of the grid's earlier device.
                                saveRegisters(dg.DevName);
                            }

                            // Reserved pairs ReserveCPS here with FreeCPS in saveRegisters, so a
                            // grid holds one 10 percent reservation at a time; with PortCPS 960
                            // that is 96.
                            if (!(dg.Reserved))
                            {
                                double percent = 0.1 * port.PortCPS;
                                port.ReserveCPS(percent);
                                dg.Reserved = true;
                            }

                            // The rows and groups are rebuilt from scratch on every read, so
                            // nothing from the previous device stays in these two lists.
                            dg.RegsList.Clear();
                            dg.DeviceGroups.Clear();

                            Dictionary<string, RegisterGroupData> grs = dev.groupsInfo;
                            Dictionary<int, DeviceRegister> regs = dev.RegistersInfo;

                            // The groups not marked protecting; it decides below whether a
                            // register is shown or held back.
                            var g = grs.Values.Where(x => x.protecting == false).ToList();
                            // prevGroup and gName cache the display name while consecutive
                            // registers share a group. dependentsPending, regToSkip and depName
                            // follow the parent register seen most recently.
                            string prevGroup = "";
                            string gName = "";
                            bool dependentsPending = false;
                            int regToSkip = 0;
                            string depName = "";

                            // Registers are handled in RegistersInfo's enumeration order; the
                            // dependent counting below relies on a parent's dependents following
                            // it directly in that order.
                            foreach (DeviceRegister dr in regs.Values)
                            {
                                // The register with id 1155 is never added to either list.
                                if (dr.Id != 1155)
                                {
                                    DataGridElement dge = DataGridElement.DeviceRegister2Element(dr);

                                    // A register's dependents are those whose ParType equals its
                                    // Id as text.
                                    var dependents = regs.Values.Where(x => x.ParType == dge.Id.ToString());
                                    if (dependents.Count() > 0)
                                    {
                                        dependentsPending = true;
                                        regToSkip = dependents.Count();
                                        depName = dge.Id.ToString();
                                    }

                                    // Only a change of group triggers a lookup; consecutive
                                    // registers of the same group reuse gName.
                                    if (dge.Group != prevGroup)
                                    {
                                        try
                                        {
                                            // When the group key is missing from groupsInfo, First
                                            // throws, the catch below logs it, and prevGroup stays
                                            // unchanged so the next register tries the lookup
                                            // again.
                                            var groupD = grs.First(x => x.Key == dr.Group);
                                            dge.DisplayGroup = groupD.Value.name;
                                            gName = groupD.Value.name;
                                            DeviceGroup deviceGroup = DeviceGroup.RegisterGroup2DeviceGroup(groupD.Value, dr.Group);
                                            if (!dg.DeviceGroups.Contains(deviceGroup))
                                            {
                                                dg.DeviceGroups.Add(deviceGroup);
                                            }
                                            prevGroup = dge.Group;
                                        }
                                        catch (InvalidOperationException ag)
                                        {
                                            Console.WriteLine("no such a group name in XML");
                                        }
                                    }
                                    else
                                    {
                                        dge.DisplayGroup = gName;
                                    }

                                    // The register goes to the visible list only when the group
                                    // added last to DeviceGroups is not a protecting group.
                                    // Otherwise, or before any known group, it is held in
                                    // ProtectingElement.
                                    if (g.FirstOrDefault(x => x.name == dg.DeviceGroups.LastOrDefault()?.name) != null)
                                    {
                                        // Only rows placed here are visible and refreshed; rows in
                                        // ProtectingElement are kept apart from RegsList.
                                        dg.RegsList.Add(dge);
                                    }
                                    else
                                    {
                                        dg.ProtectingElement.Add(dge);
                                    }

                                    // Once the counter has run out, the parent and all its
                                    // dependents are in RegsList, so their domains are set from
                                    // the parent's current value.
                                    if (regToSkip == 0 && dependentsPending != false)
                                    {
                                        var DepElem = dg.RegsList.First(x => x.Id.ToString() == depName);
                                        var depList = dg.RegsList.Where(x => x.ParType == depName);
                                        updateDependingElements(DepElem, depList, dev.DevFamily);
                                        dependentsPending = false;
                                    }
                                    else if (regToSkip > 0)
                                    {
                                        // The counter is also decremented on the parent's own
                                        // iteration. With n dependents it reaches zero on the
                                        // (n-1)-th register after the parent, so the update runs
                                        // on the n-th, once that register is in RegsList.
                                        if (dependentsPending)
                                        {
                                            regToSkip--;
                                        }
                                    }

                                }

                            }
                            // A grouping group refreshes every sub-group its registers name.
                            foreach (DeviceGroup devg in dg.DeviceGroups)
                            {
                                // Each group keeps the distinct sub-group names of its rows,
                                // matched through oldName, which is what the rows hold in Group.
                                // ZeroGroupRefresh reads these sub-groups for grouping groups.
                                devg.subGroupsRefreshing = dg.RegsList.Where(x => x.Group == devg.oldName && x.subGroupName != null).Select(x => x.subGroupName).Distinct().ToList();
                            }
                            // The grid is now online for this device. Refreshing is false, so
                            // ZeroGroupRefresh does nothing on the timer's ticks until Refreshing
                            // is set to true again.
                            dg.Offline = false;
                            dg.Mode = "ONLINE";
                            dg.Imported = false;
                            dg.Compared = false;
                            dg.DevName = DeviceSelectedItems;
                            dg.Refreshing = false;

                            List<string> groupsToRef = new List<string>();
                            // Loaded user groups are rebuilt from the new rows. A group whose
                            // Family differs from the device's Reg3000 value is marked not loaded
                            // and skipped.
                            foreach (UserGroup us in dg.UserGroups)
                            {
                                if (us.Loaded)
                                {
                                    if (us.Family != dev.IdRegsVals.Reg3000.ToString())
                                    {
                                        us.Loaded = false;
                                        continue;
                                    }
                                    foreach (int el in us.Elements)
                                    {
                                        // If a member id has no row, elem is null, and the
                                        // NullReferenceException handler below clears the whole
                                        // grid.
                                        var elem = dg.RegsList.FirstOrDefault(x => x.Id == el);
                                        // The copy carries the member's definition but not its
                                        // current or new value, so it fills in from later reads.
                                        var regInfo = new DeviceRegister()
                                        {
                                            AccType = elem.AccType,
                                            DefaultVal = elem.DefaultVal,
                                            DotPlace = elem.DotPlace,
                                            dynSubMap = elem.dynSubMap,
                                            Group = elem.Group,
                                            Has46Range = elem.Has46Range,
                                            Id = elem.Id,
                                            InRunningMod = elem.InRunningMod,
                                            isDynamic = elem.isDynamic,
                                            IsSigned = elem.IsSigned,
                                            maxVal = elem.MaxVal,
                                            minVal = elem.MinVal,
                                            MaxVal46 = elem.MaxVal46,
                                            MinVal46 = elem.MinVal46,
                                            NonStdDomain = elem.NonStdDomain,
                                            Par = elem.Par,
                                            ParDescription = elem.ParDescription,
                                            ParName = elem.ParName,
                                            ParType = elem.ParType,
                                            UnitsSI = elem.UnitsSI
                                        };
                                        // Overwriting Group places the copy under the user group's
                                        // name. The copy keeps the original Id, so reads for that
                                        // register update both rows.
                                        regInfo.Group = us.Name;

                                        dg.RegsList.Add(DataGridElement.DeviceRegister2Element(regInfo));
                                    }
                                }

                            }

                            // Restores the expanded groups saved for this device by saveRegisters;
                            // a device seen for the first time gets an empty saved state instead.
                            var grid = dg.FindChild<SfDataGrid>(Application.Current.MainWindow, "myDataGrid");
                            var gr = dg.myGroupState.Where(x => x.name == dev.DeviceName);

                            if (gr.Count() > 0)
                            {
                                var buf = gr.ElementAt(0);
                                for (int i = 0; i < grid.View.Groups.Count(); i++)
                                {
                                    Syncfusion.Data.Group g1 = grid.View.Groups[i] as Syncfusion.Data.Group;
                                    // Group keys are cast to string, so the grid's group keys are
                                    // expected to be strings.
                                    if (buf.expandedGropus.Contains((string)g1.Key))
                                    {
                                        grid.ExpandGroup(g1);
                                    }
                                }

                            }
                            else
                            {
                                dg.myGroupState.Add(new GroupState(dev.DeviceName, 1, new ObservableCollection<string>()));
                            }

                            // Starts the one-second ticks that call ZeroGroupRefresh while the
                            // grid stays online.
                            dg.Timer.Start();
                        }
                        catch (NullReferenceException e)
                        {
                            // Only NullReferenceException is handled; other exceptions from the
                            // rebuild leave this method.
                            Ch.ShowNotification(NotifType.Error, Properties.Resources.DeviceSelected);
                            dg.RegsList.Clear();
                        }
                    }
                    else
                    {
                        Ch.ShowNotification(NotifType.Info, Properties.Resources.DevicePortReady);
                        return;
                    }
                }
                else
                {
                    Ch.ShowNotification(NotifType.Error, Properties.Resources.DeviceSelected);
                    dg.RegsList.Clear();
                    return;
                }
            }
            else
            {
                Ch.ShowNotification(NotifType.Error, Properties.Resources.DeviceSelected);
                dg.RegsList.Clear();
            }
        }

        /// <summary>
        /// Sets each dependent's domain from the parent's value, taking a pending NewValue before
        /// CurValue. An enum domain fills ElemList with its names; "std" sets the numeric limits
        /// and redraws the row. If no pair matches the parent's value, the dependents are left as
        /// they are.
        /// </summary>
        private void updateDependingElements(DataGridElement elem, IEnumerable<DataGridElement> list, DeviceFamily df)
        {
            string domainName = "";
            if (elem.NewValue.Equals(""))
            {
                domainName = elem.CurValue;
            }
            else
            {
                domainName = elem.NewValue;
            }

            var dmp = elem.NonStdDomain.FirstOrDefault(x => domainName == x.name);


            foreach (DataGridElement dge in list)
            {
                if (dmp != null)
                {
                    // The same offset rule as elsewhere: dependent id 203 under parent id 200 uses
                    // dynmapEntries[2].
                    int index = dge.id - elem.id;

                    string dyndomain = dmp.dynmapEntries[index - 1].domainName;
                    dge.DynamicParType = dyndomain;
                    if (dyndomain != "std")
                    {

                        var dom = Ch.getDomain(df, dyndomain);
                        List<string> st = new List<string>();

                        foreach (DevRegEnumPair prt in dom.ToList())
                        {
                            st.Add(prt.name);
                        }
                        dge.ElemList = st;
                    }
                    else
                    {
                        dge.MinVal = dmp.dynmapEntries[index - 1].stdDomainMin;
                        dge.MaxVal = dmp.dynmapEntries[index - 1].stdDomainMax;

                        rowUpdate(dge);
                    }
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread here, and any exception from
        /// the refresh is swallowed so the timer keeps ticking.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (dg.Imported == false && dg.Offline == false)
            {
                try
                {
                    ZeroGroupRefresh();
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// Sends live reads for the grid's group rows, only while online and Refreshing. Avant
        /// reads the whole id span of group "0". Orion and Sirius read each flagged group, or each
        /// of its sub-groups, in blocks of up to 32 registers. Then, for every family, each ZeroRef
        /// user group is read one register at a time. Answers come back as "ZeroGroup" and are
        /// handled in OnModbusAnswer.
        /// </summary>
        private void ZeroGroupRefresh()
        {

            if (dg.Imported == false && dg.Refreshing == true && dg.Offline == false)
            {
                List<int> list = new List<int>();
                var dev = Ch.Devices[dg.DevName];

                if (dev != null)
                {
                    var port = Ch.Ports[dev.PortName];

                    if (port.IsOpen == true)
                    {
                        if (dev.DevFamily == DeviceFamily.Avant)
                        {
                            // If no row is in group "0", Max throws, and OnTimedEvent's catch ends
                            // the tick.
                            var ls = dg.RegsList.Where(x => x.Group == "0");
                            int max = ls.Select(x => x.Id).Max();
                            int min = ls.Select(x => x.Id).Min();
                            int start = min;
                            // Splits the max - min + 1 registers into reads of up to 32. For min
                            // 100 and max 170 that is 71, giving count 2 and remainder 7, so
                            // list becomes [32, 32, 7]. The reads start at 100, 132 and 164, and
                            // the last one covers 164 to 170.
                            int count = (max - min + 1) / 32;
                            int i = 0;
                            //читаем сразу по 32 регистра за раз
                            while (i < count)
                            {
                                i++;

                                list.Add(32);
                            }
                            if ((max - min + 1) % 32 != 0)
                            {
                                list.Add((max - min + 1) % 32);
                            }

                            // Above the load threshold this tick sends nothing and shows no
                            // notice; the next tick tries again.
                            if (port.AllocatedPortCPSPercent < 0.8)
                            {
                                for (int k = 0; k < list.Count; k++)
                                {

                                    MsgData msg = new MsgData(dg.DevName,
                                    "ZeroGroup",
                                    CommOperType.Read,
                                    rnd.Next(),
                                    (ushort)start,
                                    list[k],
                                    0, false, 0);
                                    // Each block starts 32 after the one before, so the blocks
                                    // cover the span without gaps.
                                    start = start + 32;
                                    var res = this.Ch.ExecSingleOperation(msg);

                                    if (res != TransmissionResult.Successful)
                                    {
                                        Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                        return;
                                    }
                                }
                            }
                        }
                        else if (dev.DevFamily == DeviceFamily.Orion || dev.DevFamily == DeviceFamily.Sirius)
                        {

                            // Orion and Sirius read only their flagged groups; any other family
                            // besides Avant skips straight to the user groups below.
                            foreach (DeviceGroup devg in dg.DeviceGroups)
                            {
                                // Only groups flagged refresching and holding rows are read.
                                // Their registers are found by the group's oldName, which is the
                                // value each element holds in Group.
                                if (devg.refresching && dg.RegsList.Any(x => x.Group == devg.oldName))
                                {
                                    var ls = dg.RegsList.Where(x => x.Group == devg.oldName);
                                    int max = ls.Select(x => x.Id).Max();
                                    int min = ls.Select(x => x.Id).Min();


                                    // Groups named in the hub's GroupingGroup are read one
                                    // sub-group span at a time rather than as one span over all
                                    // their rows.
                                    if (_ch.GroupingGroup.Contains(devg.name))
                                    {
                                        foreach (var name in devg.subGroupsRefreshing)
                                        {
                                            // Sub-group rows are matched by subGroupName across
                                            // all of RegsList, not only within this group.
                                            var lst = dg.RegsList.Where(x => x.subGroupName == name);
                                            max = lst.Select(x => x.Id).Max();
                                            min = lst.Select(x => x.Id).Min();
                                            int start = min;
                                            int count = (max - min + 1) / 32;
                                            // When min equals max, a single one-register read is
                                            // sent.
                                            if (min == max)
                                            {
                                                MsgData msg1 = new MsgData(dg.DevName,
                                             "ZeroGroup",
                                             CommOperType.Read,
                                             rnd.Next(),
                                             (ushort)min,
                                             1,
                                             0, false, 0);
                                                start = start + 32;
                                                var res1 = this.Ch.ExecSingleOperation(msg1);

                                                if (res1 != TransmissionResult.Successful)
                                                {
                                                    Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                int i = 0;
                                                // The block list is shared, so it is cleared before
                                                // each new span is split.
                                                list.Clear();

                                                while (i < count)
                                                {
                                                    i++;

                                                    list.Add(32);
                                                }
                                                if ((max - min + 1) % 32 != 0)
                                                {
                                                    list.Add((max - min + 1) % 32);
                                                }

                                                if (port.AllocatedPortCPSPercent < 0.8)
                                                {
                                                    for (int k = 0; k < list.Count; k++)
                                                    {

                                                        MsgData msg = new MsgData(dg.DevName,
                                                        "ZeroGroup",
                                                        CommOperType.Read,
                                                        rnd.Next(),
                                                        (ushort)start,
                                                        list[k],
                                                        0, false, 0);
                                                        start = start + 32;
                                                        var res = this.Ch.ExecSingleOperation(msg);

                                                        if (res != TransmissionResult.Successful)
                                                        {
                                                            Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A group that is not a grouping group is read as one span
                                        // from its lowest to its highest id, split into blocks the
                                        // same way as for Avant.
                                        int start = min;
                                        int count = (max - min + 1) / 32;

                                        if (min == max)
                                        {
                                            MsgData msg1 = new MsgData(dg.DevName,
                                         "ZeroGroup",
                                         CommOperType.Read,
                                         rnd.Next(),
                                         (ushort)min,
                                         1,
                                         0, false, 0);
                                            start = start + 32;
                                            var res1 = this.Ch.ExecSingleOperation(msg1);

                                            if (res1 != TransmissionResult.Successful)
                                            {
                                                Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            int i = 0;
                                            list.Clear();

                                            while (i < count)
                                            {
                                                i++;

                                                list.Add(32);
                                            }
                                            if ((max - min + 1) % 32 != 0)
                                            {
                                                list.Add((max - min + 1) % 32);
                                            }

                                            if (port.AllocatedPortCPSPercent < 0.8)
                                            {
                                                for (int k = 0; k < list.Count; k++)
                                                {

                                                    MsgData msg = new MsgData(dg.DevName,
                                                    "ZeroGroup",
                                                    CommOperType.Read,
                                                    rnd.Next(),
                                                    (ushort)start,
                                                    list[k],
                                                    0, false, 0);
                                                    start = start + 32;
                                                    var res = this.Ch.ExecSingleOperation(msg);

                                                    if (res != TransmissionResult.Successful)
                                                    {
                                                        Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Runs for every family after the group reads.
                        foreach (UserGroup us in dg.UserGroups)
                        {
                            if (us.ZeroRef && us.Loaded)
                            {
                                foreach (int numberEl in us.Elements)
                                {
                                    // First throws when a member id has no row, which ends the
                                    // tick through OnTimedEvent's catch.
                                    var el = dg.RegsList.First(x => x.Id == numberEl);
                                    var msg = new MsgData(dg.DevName,
                                    "ZeroGroup",
                                    CommOperType.Read,
                                    rnd.Next(),
                                    (ushort)el.Id,
                                    1,
                                    0, false, 0);
                                    var res = this.Ch.ExecSingleOperation(msg);

                                    // Unlike the blocks above, a refused read here does not end
                                    // the loop; the remaining members are still tried.
                                    if (res != TransmissionResult.Successful)
                                    {
                                        Ch.ShowNotification(NotifType.Warning, Properties.Resources.QueueFullAgainLater);
                                    }
                                }

                            }

                        }

                    }
                    else
                    {
                        Ch.ShowNotification(NotifType.Info, Properties.Resources.DevicePortReady);
                        return;
                    }

                }
                else
                {
                    Ch.ShowNotification(NotifType.Error, Properties.Resources.DeviceSelected);
                    dg.RegsList.Clear();

                }
            }
        }
        /// <summary>
        /// Maps a raw value to its name through NonStdDomain, then NonStdDomainExt; a value found
        /// in neither is shown as its digits.
        /// </summary>
        private string getElements(DataGridElement dge, int val)
        {
            DevRegEnumPair df;
            try
            {
                df = dge.NonStdDomain.First(x => x.val == val);
            }
            catch (InvalidOperationException ioe)
            {
                try
                {
                    df = dge.NonStdDomainExt.First(x => x.val == val);
                }
                catch (Exception e)
                {
                    return val.ToString();
                }

            }

            return df.name;
        }

        /// <summary>
        /// The reverse of the method above: maps a name to its value, returning -1 when neither
        /// domain has the name.
        /// </summary>
        private int getElements(DataGridElement dge, string name)
        {
            DevRegEnumPair df;
            try
            {
                df = dge.NonStdDomain.First(x => x.name == name);
            }
            catch (InvalidOperationException ioe)
            {
                try
                {
                    df = dge.NonStdDomainExt.First(x => x.name == name);
                }
                catch (Exception e)
                {
                    return -1;
                }

            }
            return df.val;
        }

        /// <summary>
        /// Puts each answered value into the rows of its register: a read becomes CurValue, a
        /// written row takes its new value and is unchecked. Dependents follow their parent's
        /// value. A failed answer only notifies.
        /// </summary>
        private void OnModbusAnswer(MsgData msg)
        {
            // The caller id tells which order is answered: "DataGrid_REF" is a refresh,
            // "DataGrid_W" a write, and anything else (here "ZeroGroup") a live read.
            if (msg.callerId == "DataGrid_REF")
            {
                // Every answer, failed or not, is one refresh read less to wait for.
                dg.RefreshedCounter--;
            }
            else if (msg.callerId == "DataGrid_W")
            {
                // The answered write is no longer pending.
                toSend.Remove(msg);
            }

            if (msg.Result != CommOperResult.Done)
            {
                Ch.ShowNotification(NotifType.Warning, String.Format(Properties.Resources.CommErrorRegister, msg.regAddr));
                return;
            }

            // The device is looked up by dg.DevName, which the subscription filter has already
            // matched against the answer's deviceId.
            var dev = Ch.Devices[dg.DevName];
            // msg.val holds one value for each register starting at regAddr, so a 32-register
            // block gives values for regAddr to regAddr + 31.
            for (int i = 0; i < msg.val.Length; i++)
            {
                // A group read spans ids without a row; a user group copy shares its row's id.
                foreach (DataGridElement dge in dg.RegsList.Where(x => x.Id == msg.regAddr + i).ToList())
                {
                    string text = rawToText(dge, msg.val[i], dev.DevFamily);
                    // Dependents are redone only when the value they follow changes, not on
                    // every live read.
                    bool changed = dge.CurValue != text || msg.callerId == "DataGrid_W";
                    dge.CurValue = text;
                    if (msg.callerId == "DataGrid_W")
                    {
                        dge.NewValue = "";
                        dge.CheckedBox = false;
                    }
                    // Dependents of this row are found by its Id as text in their ParType, the
                    // same link ReadDeviceRegisters uses.
                    var depList = dg.RegsList.Where(x => x.ParType == dge.Id.ToString()).ToList();
                    if (changed && depList.Count() > 0)
                    {
                        updateDependingElements(dge, depList, dev.DevFamily);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a raw value: "std" rows as a number, signed when IsSigned, scaled down by
        /// DotPlace (1234 with DotPlace 2 is 12.34); enum rows by name. A dependent has no domain
        /// before its parent's value is known and shows the digits.
        /// </summary>
        private string rawToText(DataGridElement dge, ushort raw, DeviceFamily df)
        {
            if (dge.ParType == "std" || dge.DynamicParType == "std")
            {
                // For a signed row the raw bits are read as a 16-bit signed value, so raw 65535
                // shows as -1 and raw 65526 with DotPlace 1 as -1.0.
                double v = dge.IsSigned ? (short)raw : raw;
                return Math.Round(v * Math.Pow(10, -dge.DotPlace), dge.DotPlace).ToString();
            }
            // A dynamic enum row uses the domain that updateDependingElements last set in
            // DynamicParType.
            if (dge.isDynamic)
            {
                var pair = dge.DynamicParType == null ? null : Ch.getDomain(df, dge.DynamicParType).FirstOrDefault(x => x.val == raw);
                return pair != null ? pair.name : raw.ToString();
            }
            // A fixed enum row is named through NonStdDomain, then NonStdDomainExt, and falls back
            // to its digits.
            return getElements(dge, raw);
        }

        //сохранение вида грида
        private void saveRegisters(string name)
        {
            // Frees the 10 percent reservation made in ReadDeviceRegisters and clears Reserved,
            // then records the keys of the expanded groups in the device's GroupState. A device or
            // port name not in the hub's dictionaries ends it with only a console line.
            try
            {
                var dev = Ch.Devices[name];
                var port = Ch.Ports[dev.PortName];
                double percent = 0.1 * port.PortCPS;
                port.FreeCPS(percent);
                dg.Reserved = false;
                var gr = dg.FindChild<SfDataGrid>(Application.Current.MainWindow, "myDataGrid");
                var gs = dg.myGroupState.FirstOrDefault(x => x.name == dev.DeviceName);
                int count = gr.View.Groups.Count();
                // The saved list is cleared first, so it holds only the groups expanded at this
                // moment.
                gs.expandedGropus.Clear();
                for (int i = 0; i < count; i++)
                {
                    Syncfusion.Data.Group g = gr.View.Groups[i] as Syncfusion.Data.Group;
                    if (g.IsExpanded)
                    {
                        gs.expandedGropus.Add(g.Key.ToString());
                    }
                }
            }
            catch (KeyNotFoundException er)
            {
                Console.WriteLine("do not save");
            }
        }

        /// <summary>
        /// Forces the grid to redraw one element's row. A row that is not currently generated, for
        /// example one scrolled out of view, is skipped.
        /// </summary>
        private void rowUpdate(DataGridElement dge)
        {
            var gr = dg.FindChild<SfDataGrid>(Application.Current.MainWindow, "myDataGrid");

            // RowIndex -1 marks generated rows that are not data rows, so those are excluded from
            // the match.
            var row = GridHelper.GetRowGenerator(gr).Items.FirstOrDefault(x => x.RowIndex != -1 && x.RowData == dge);

            if (row != null)
            {
                GridHelper.UpdateDataRow(gr, row.Index);
            }
        }

        //сохранение конфигурации грида
        public void SaveActualGridConfiguration()
        {
            // FileMode.Create replaces any earlier backup. This runs on the backup timer's
            // thread-pool thread.
            var fs = new FileStream("\\lanbedex\\BackupSettingsDataGrid.xml",
                        FileMode.Create);

            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            var xml = XmlWriter.Create(fs, settings);


            // The root element is named gridData with prefix x in the namespace "123"; it holds a
            // grid element with a visible attribute and a device element with a name attribute.
            xml.WriteStartElement("x", "gridData", "123");

            xml.WriteStartElement("grid");
            xml.WriteAttributeString("visible", null, dg.WinOpened.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement("device");
            xml.WriteAttributeString("name", null, GridBackup.DeviceName);
            xml.WriteEndElement();
            xml.WriteEndElement();

            // Closing the XmlWriter flushes it, but by default it does not close the stream
            // underneath, so the FileStream is closed separately.
            xml.Close();

            fs.Close();
        }

        /// <summary>
        /// Holds the name of the device chosen last, which SaveActualGridConfiguration writes into
        /// the backup.
        /// </summary>
        private GridBackupData GridBackup = new GridBackupData();

        private void SetTimer()
        {

            // 2 * 10000 ms is 20 seconds. The timer repeats and is enabled at once, so the first
            // backup is written 20 seconds after construction.
            backupTimer = new System.Timers.Timer(2 * 10000);
            backupTimer.Elapsed += OnBackupTimedEvent;
            backupTimer.AutoReset = true;
            backupTimer.Enabled = true;
        }

        private void OnBackupTimedEvent(Object source, ElapsedEventArgs e)
        {
            SaveActualGridConfiguration();
        }

        public System.Nullable<int> SelItem
        {
            get
            {
                return selItem;
            }
            set
            {
                selItem = value;
                this.OnPropertyChanged("SelItem");
            }
        }

        private string selectedItems;
        public string SelectedItems
        {
            get
            {
                return selectedItems;
            }
            set
            {
                selectedItems = value;
                this.OnPropertyChanged("SelectedItems");

            }
        }

        private DataGridElement watchedSelItem;
        /// <summary>
        /// Null is ignored by the setter, so clearing the selection keeps the last row and
        /// Grid.curAdress unchanged.
        /// </summary>
        public DataGridElement WatchedSelItem
        {
            get
            {
                // Reading the property also updates Grid.curAdress, once a row was selected.
                if (watchedSelItem != null)
                    Grid.curAdress = this.watchedSelItem.Id;
                return watchedSelItem;

            }
            set
            {
                if (value != null)
                {
                    watchedSelItem = value;
                    Grid.curAdress = this.watchedSelItem.Id;
                    this.OnPropertyChanged("WatchedSelItem");
                }
            }
        }

        /// <summary>
        /// Prepares the shared grid state before anything can use it: new RowsList and group state,
        /// loaded user groups, and one GroupState per known device. It then wires the commands, the
        /// refresh timer (left disabled) and the backup timer (started at once), and subscribes to
        /// answers last.
        /// </summary>
        public IPViewModel(IEventAggregator ea, ICommunicationHub ch, IDataGrid _dg)
        {
            Ch = ch;
            _ea = ea;
            dg = _dg;
            rnd = new Random();
            // Replacing RegsList here discards any rows the injected grid held before.
            dg.RegsList = new ObservableCollection<DataGridElement>();
            dg.UserGroups = dg.loadUserGroups();
            dg.myGroupState = new ObservableCollection<GroupState>();
            foreach (string key in Ch.Devices.Keys)
            {
                // Each device starts with an empty list of expanded groups, which saveRegisters
                // and ReadDeviceRegisters later fill and read.
                dg.myGroupState.Add(new GroupState(key, 1, new ObservableCollection<string>()));
            }

            ReadDeviceRegistersCommand = new DelegateCommand(ReadDeviceRegisters);
            RefreshDeviceRegistersCommand = new DelegateCommand(RefreshDeviceRegisters);
            WriteDeviceRegistersCommand = new DelegateCommand(WriteDeviceRegisters);
            selItem = null;

            // One-second repeating refresh timer; it stays disabled until ReadDeviceRegisters
            // starts it after a successful read.
            dg.Timer = new Timer();
            dg.Timer.Interval = 1000;
            dg.Timer.Elapsed += OnTimedEvent;
            dg.Timer.AutoReset = true;
            dg.Timer.Enabled = false;
            SetTimer();
            // Created here too, so OnModbusAnswer can remove a write answer even before
            // WriteDeviceRegisters has run.
            toSend = new List<MsgData>();
            // Answers to the grid's own orders, for the device shown, come back on the UI thread.
            _ea.GetEvent<ModbusEvent>().Subscribe(OnModbusAnswer, ThreadOption.UIThread, false,
                x => (x.callerId == "DataGrid_REF" || x.callerId == "ZeroGroup" || x.callerId == "DataGrid_W") && x.deviceId == dg.DevName);

        }
    }
}
