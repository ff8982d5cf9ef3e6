/*
 * Holds the data shapes for the charts and a converter for visibility bindings, and drives the
 * ports screen. PortsViewModel copies the hub's Ports and Devices collections into flat PortRow
 * and DeviceRow lists once at construction and then on every tick of a one-second DispatcherTimer,
 * so the work and the change notifications happen on the UI thread. Each refresh swaps in
 * brand-new lists rather than editing the old ones, which is what lets the grids notice the
 * change. The timer keeps running until an app event reports the PortsDockerView window closing.
 */
using Unity;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO.Ports;
using Syncfusion.UI.Xaml.Grid;
using Common;
using MaterialForms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using log4net.Repository.Hierarchy;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Windows.Data;
using MahApps.Metro.Controls;
using System.Globalization;
using MahApps.Metro.Controls.Dialogs;
using System.Linq;
using System.Windows.Threading;

namespace PortModule.ViewModels
{
    public class ChartPoint
    {
        DateTime sampleTime;
        double val;

        public DateTime SampleTime
        {
            get { return sampleTime; }
            set { sampleTime = value; }
        }
        public double Val
        {
            get { return val; }
            set { val = value; }
        }
    }

    /// <summary>
    /// Carries a point together with the id of the chart line it is meant for.
    /// </summary>
    public class ChartPointDressed
    {//before being sent to GUI...
        public ChartPoint cp;
        public string chartID;
    }

    public class ChartLine : INotifyPropertyChanged
    {
        
        ObservableCollection<ChartPoint> line;
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public ChartLine()
        {
            line = new ObservableCollection<ChartPoint>();
        }

        /// <summary>
        /// Replacing the whole collection raises PropertyChanged for Line; adding or removing
        /// points is reported only by the ObservableCollection's own events.
        /// </summary>
        public ObservableCollection<ChartPoint> Line
        {
            get { return line; }
            set
            {
                line = value;
                this.NotifyPropertyChanged("Line");
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class ChartsData : INotifyPropertyChanged
    {
        Dictionary<String, ChartLine> chartData;
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public ChartsData()
        {
            chartData = new Dictionary<String, ChartLine>();
        }

        /// <summary>
        /// A plain Dictionary raises no events, so adding or changing a key in the existing one
        /// goes unnoticed by bindings; only assigning a new dictionary through this setter
        /// notifies.
        /// </summary>
        public Dictionary<String, ChartLine> ChartData
        {
            get { return chartData; }
            set
            {
                chartData = value;
                this.NotifyPropertyChanged("ChartData");
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

    public class BoolToVisibilityConverter : IValueConverter
    {

        /// <summary>
        /// The value is unboxed straight to bool, so a null or non-bool value throws instead of
        /// falling back; true gives Visible, false gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Only Visible maps back to true; both Hidden and Collapsed give false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((Visibility)value == Visibility.Visible)
            {
                return true;
            }
            return false;
        }
    }

    public class LineColor
    {
        public String color;
        public Boolean used;
    }

    /// <summary>
    /// The ports and devices screen: one row per port (parameters, allocation, statistics) and one
    /// per device, rebuilt from the hub every second.
    /// </summary>
    public class PortsViewModel : BindableBase
    {
        private ICommunicationHub ch;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so Refresh can set bound properties
        /// without marshalling.
        /// </summary>
        private DispatcherTimer refreshTimer;
        private List<PortRow> portsList;
        private List<DeviceRow> devicesList;
        private string sysComPorts;

        public List<PortRow> PortsList
        {
            get { return portsList; }
            set { SetProperty(ref portsList, value); }
        }

        public List<DeviceRow> DevicesList
        {
            get { return devicesList; }
            set { SetProperty(ref devicesList, value); }
        }

        /// <summary>The system's COM ports, shown in the tooltip of the screen's title.</summary>
        public string SysComPorts
        {
            get { return sysComPorts; }
            set { SetProperty(ref sysComPorts, value); }
        }

        /// <summary>
        /// dc is MahApps' coordinator handed over by the view; this screen only shows data.
        /// </summary>
        public PortsViewModel(IDialogCoordinator dc, ICommunicationHub ch, IEventAggregator ea)
        {
            this.ch = ch;
            // The first scan and refresh run before the timer starts, so the grids are filled at
            // once instead of one second later.
            scanSysComPorts();
            Refresh(null, EventArgs.Empty);
            refreshTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            refreshTimer.Tick += Refresh;
            refreshTimer.Start();
            // A closed pane stops refreshing; showing the screen again makes a new one.
            ea.GetEvent<AppEvent>().Subscribe(ad => refreshTimer.Stop(), ThreadOption.UIThread, false,
                ad => ad.appOperType == "WINDOW_CLOSE" && ad.arguments == "PortsDockerView");
        }

        public void scanSysComPorts()
        {
            string[] names = SerialPort.GetPortNames();
            // For example, COM1 and COM3 give "COM1, COM3"; with no ports the text says so instead
            // of being empty.
            SysComPorts = names.Length > 0 ? string.Join(", ", names) : "No COM ports";
        }

        private void Refresh(object sender, EventArgs e)
        {
            // New lists are built every tick, so SetProperty always sees a different reference and
            // raises PropertyChanged. Allocation turns the fraction into a percentage with one
            // decimal: 0.12345 becomes 12.345, rounds to 12.3 and shows as "12.3%", using the
            // current culture's decimal separator.
            PortsList = ch.Ports.Values.Select(p => new PortRow()
            {
                PortName = p.PortName,
                Parameters = p.Parameters,
                IsOpen = p.IsOpen,
                Allocation = Math.Round(p.AllocatedPortCPSPercent * 100.0, 1).ToString() + "%",
                Successful = p.Statistics.Successful,
                Timeout = p.Statistics.Timeout,
                QueueFull = p.Statistics.QueueFull,
                Error = p.Statistics.Error
            }).ToList();
            // A device whose IdRegsVals is null shows an empty IdRegs; otherwise the six
            // identification register values are joined with commas in the order 3000, 3004, 3006,
            // 3015, 3016, 3017.
            DevicesList = ch.Devices.Values.Select(d => new DeviceRow()
            {
                DeviceName = d.DeviceName,
                PortName = d.PortName,
                DevAddr = d.DevAddr,
                DevFamily = d.DevFamily.ToString(),
                IdRegs = d.IdRegsVals == null ? "" : string.Join(", ", d.IdRegsVals.Reg3000, d.IdRegsVals.Reg3004, d.IdRegsVals.Reg3006,
                    d.IdRegsVals.Reg3015, d.IdRegsVals.Reg3016, d.IdRegsVals.Reg3017)
            }).ToList();
        }
    }

    /// <summary>One port as the ports grid shows it.</summary>
    public class PortRow
    {
        public string PortName { get; set; }
        public string Parameters { get; set; }
        public bool IsOpen { get; set; }
        public string Allocation { get; set; }
        /// <summary>
        /// These counters are copied from the port's Statistics at each refresh, so they show the
        /// totals at that moment.
        /// </summary>
        public long Successful { get; set; }
        public long Timeout { get; set; }
        public long QueueFull { get; set; }
        public long Error { get; set; }
    }

    /// <summary>One device as the devices grid shows it; IdRegs lists registers 3000..3017.</summary>
    public class DeviceRow
    {
        public string DeviceName { get; set; }
        public string PortName { get; set; }
        /// <summary>
        /// A byte, so device addresses shown here range from 0 to 255.
        /// </summary>
        public byte DevAddr { get; set; }
        public string DevFamily { get; set; }
        public string IdRegs { get; set; }
    }
}
