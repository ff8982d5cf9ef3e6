/*
 * Drives a live chart of device registers read through Ch. AddWatchedReg turns each register
 * picked in the chooser into a WatchedParam with its own color, line, series and Y axis, keyed in
 * ChData by device and register id. Turning IsSamplingActive on reserves port bandwidth,
 * subscribes to ModbusEvent replies and starts a one-shot timer; each OnTimedEvent round sends one
 * read per parameter and rearms the timer. Received queues each reply as a point in pointsBuffer,
 * and the timer moves queued points onto the chart lines on the UI thread at most every 500 ms.
 * Parameter sets are saved and loaded as XML.
 */
using NetBike.Xml;
using Prism.Commands;
using Prism.Events;
using Syncfusion.UI.Xaml.Charts;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using OfficeOpenXml;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Timer = System.Timers.Timer;
using System.Runtime.CompilerServices;
using Common;
using MaterialForms;
using System.Windows.Data;

namespace PortModule.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for the bindable values below. ThisChart must be set to the view's
    /// chart before any parameter is added, as AddWatchedReg and LoadSet use its series and
    /// resources.
    /// </summary>
    public class ChartsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Layout strings for the view: visibilities are "Visible" or "Collapsed" and row heights
        /// are "*" or "0". ShowChooser and HideChooser swap them, so only one of chart and chooser
        /// takes the space.
        /// </summary>
        private string chartVisibility = "Visible";
        private string chooserVisibility = "Collapsed";
        private string chartHeight = "*";
        private string chooserHeight = "0";
        /// <summary>
        /// FilerRecords treats "All Columns" as a search of GroupPar, ParName and ParDescription at
        /// once. Any other value must name a DeviceRegister property, because the filters look it
        /// up by reflection.
        /// </summary>
        private string filterOption = "All Columns";
        private string filterText = string.Empty;
       
       
        private ICommunicationHub _ch;
        public ICommunicationHub Ch
        {
            get { return _ch; }
            set { _ch = value; }
        }

        /// <summary>
        /// Holds one ChartLine per watched parameter under the key "Device|ParamID", the same key
        /// Received puts on queued points. Each line's Line collection is a series' ItemsSource.
        /// </summary>
        private ChartsData chData;
        private SfChart thisChart;
        private IEventAggregator Ea;
        private string deviceSelectedItems;
        private KeyValuePair <string, DeviceData> selectedDevice;
        private ObservableCollection<WatchedParam> watched;
        private KeyValuePair<int, DeviceRegister> selectedRegister;

        /// <summary>
        /// TextChangeEvent calls this after updating FilterText, with no null check, so the view
        /// has to assign it before any filter text is typed.
        /// </summary>
        internal FilterChanged filterChanged;
        
      
        private ICommand textchanged;
        private string chartXDivVal;
        private string chartXDivType;
        private string chartCPSString;
        private string filterCondition;

        /// <summary>
        /// Used as seconds per round: the timer waits SampleRate*1000 ms between rounds, and each
        /// parameter's bandwidth demand is taken as 1/SampleRate.
        /// </summary>
        private double sampleRate;
        /// <summary>
        /// Counts read requests sent, not replies received. Each round adds the number of
        /// parameters read, and ClearData resets it.
        /// </summary>
        private int samplesCount;
        /// <summary>
        /// One-shot timer (AutoReset false), created by EnableSampling, rearmed by each
        /// OnTimedEvent and disposed by DisableSampling; it is null while sampling is off.
        /// </summary>
        private Timer aTimer;
        /// <summary>
        /// Ten colors, one per possible watched parameter, matching the limit of 10 in
        /// AddWatchedReg; findColor and freeColor toggle their used flags.
        /// </summary>
        public LineColor[] colorsTab;
        private WatchedParam watchedSelItem;
        private bool isSamplingActive;
        /// <summary>
        /// Source of the random value passed in each read request's MsgData.
        /// </summary>
        private Random rnd;
        /// <summary>
        /// Received fills this queue and the flush in OnTimedEvent drains it, so points reach the
        /// chart in batches instead of one redraw per reply.
        /// </summary>
        private ConcurrentQueue <ChartPointDressed> pointsBuffer;
        private ILog Logger;
        /// <summary>
        /// Time of the last flush of pointsBuffer. Its default, DateTime.MinValue, makes the first
        /// round flush.
        /// </summary>
        private DateTime LastRefreshTime;
        // The parameters and rate the running reservation was made for.
        private List<WatchedParam> reservedWatched;
        private double reservedRate;

        #region Get/Set

        public string DeviceSelectedItems
        {
            get { return deviceSelectedItems; }
            set
            {
                deviceSelectedItems = value;
                OnPropertyChanged("DeviceSelectedItems");
            }
        }

        public KeyValuePair <string, DeviceData> SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        public KeyValuePair<int, DeviceRegister> SelectedRegister
        {
            get { return selectedRegister; }
            set
            {
                selectedRegister = value;
                OnPropertyChanged("SelectedRegister");
            }
        }

        public ICommand AddWatchedRegCommand { get; private set; }
        public ICommand HideChooserCommand { get; private set; }
        public ICommand ShowChooserCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }
        public ICommand SaveSetCommand { get; private set; }
        public ICommand LoadSetCommand { get; private set; }
        public ICommand ExportToGraphicCommand { get; private set; }
        public ICommand RemoveParamCommand { get; private set; }
        public ICommand ClearDataCommand { get; private set; }
        
        /// <summary>
        /// Null is ignored, so after the view clears its selection this still holds the last
        /// parameter picked. RemoveParam checks that it is still in Watched.
        /// </summary>
        public WatchedParam WatchedSelItem
        {
            get { return watchedSelItem; }
            set
            {
                if (value != null)
                {
                    watchedSelItem = value;
                    OnPropertyChanged("WatchedSelItem");
                }
            }
        }

        public string ChartVisibility
        {
            get { return chartVisibility; }
            set
            {
                chartVisibility = value;
                OnPropertyChanged("ChartVisibility");
            }
        }


        /// <summary>
        /// Like ChartXDivType and ChartCPSString, this notifies only when the value really changes.
        /// </summary>
        public string ChartXDivVal
        {
            get { return chartXDivVal; }
            set
            {
                if (value != chartXDivVal)
                {
                chartXDivVal = value;
                OnPropertyChanged("ChartXDivVal");
                }
            }
        }

        public string ChartXDivType
        {
            get { return chartXDivType; }
            set
            {
                if (value != chartXDivType)
                {
                chartXDivType = value;
                OnPropertyChanged("ChartXDivType");
                }
            }
        }
        public string ChartCPSString
        {
            get { return chartCPSString; }
            set
            {
                if (value != chartCPSString)
                {
                    chartCPSString = value;
                    OnPropertyChanged("ChartCPSString");
                }
            }
        }

        public string ChooserVisibility
        {
            get { return chooserVisibility; }
            set
            {
                chooserVisibility = value;
                OnPropertyChanged("ChooserVisibility");
            }
        }

        public string ChartHeight
        {
            get { return chartHeight; }
            set
            {
                chartHeight = value;
                OnPropertyChanged("ChartHeight");
            }
        }

        public string ChooserHeight
        {
            get { return chooserHeight; }
            set
            {
                chooserHeight = value;
                OnPropertyChanged("ChooserHeight");
            }
        }
        public string FilterOption
        {
            get { return filterOption; }
            set { filterOption = value; OnPropertyChanged("FilterOption"); }
        }
        public string FilterText
        {
            get { return filterText; }
            set { filterText = value; OnPropertyChanged("FilterText"); }
        }

        public string FilterCondition
        {
            get { return filterCondition; }
            set { filterCondition = value; OnPropertyChanged("FilterCondition"); }
        }

        /// <summary>
        /// Setting the rate refreshes the per-port load string at once. While sampling, the next
        /// round's interval follows the new value, but the bandwidth reservation keeps
        /// reservedRate, the rate it was made with.
        /// </summary>
        public double SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; OnPropertyChanged("SampleRate");
                ChartCPSString = getChartCPSSumString(getChartCPSSum());
            }
        }

        public int SamplesCount
        {
            get { return samplesCount; }
            set { samplesCount = value; OnPropertyChanged("SamplesCount");
            }
        }

        /// <summary>
        /// Each read builds a new command that forwards its parameter to TextChangeEvent and can
        /// always run.
        /// </summary>
        public ICommand TextChanged
        {
            get
            {
                return new DelegateCommand<object>((pram) =>TextChangeEvent(pram), 
                    (pram) => true);
            }
            set
            {
                this.textchanged = value;
                OnPropertyChanged("TextChanged");
            }
        }

        

        public ObservableCollection<WatchedParam> Watched
        {
            get { return watched; }
            set { watched = value;
                OnPropertyChanged("Watched");
            }
        }

        /// <summary>
        /// The setter does not compare with the current state: true runs EnableSampling and false
        /// runs DisableSampling. When EnableSampling refuses for lack of bandwidth it leaves
        /// isSamplingActive false, and the notification still fires so a bound toggle reads back
        /// false.
        /// </summary>
        public bool IsSamplingActive
        {
            get { return isSamplingActive; }
            set
            {
                if (value)
                {
                    EnableSampling();
                }
                else
                {
                    DisableSampling();
                }
                OnPropertyChanged("IsSamplingActive");
            }
        }

        public ChartsData ChData
        {
            get { return chData; }
            set { chData = value; }
        }

        /// <summary>
        /// Set by the view; AddWatchedReg, RemoveParam, LoadSet and ExportToGraphic all use it.
        /// </summary>
        public SfChart ThisChart
        {
            get { return thisChart; }
            set { thisChart = value; }
        }

        #endregion
        /// <summary>
        /// Unsubscribes first so no more replies get queued, then frees the bandwidth
        /// EnableSampling reserved and disposes the timer.
        /// </summary>
        private void DisableSampling()
        {
            Ea.GetEvent<ModbusEvent>().Unsubscribe(Received);
            CalcAndFreeCPS();
            aTimer.Enabled = false;
            aTimer.Dispose();
            aTimer = null;
            isSamplingActive = false;
            // Points not yet flushed are dropped rather than drawn.
            pointsBuffer.Clear();
            // Ends every line with a NaN point stamped now, the same value Received uses for a
            // failed read, so this session's last point is not joined to a later session's first.
            foreach (KeyValuePair<string, ChartLine> obj in ChData.ChartData)
            {
                obj.Value.Line.Add(new ChartPoint() { SampleTime = DateTime.Now, Val = double.NaN});
            }
            
        }

        /// <summary>
        /// Frees the same amount CalcAndReserveCPS reserved, computed from Watched and SampleRate
        /// as they were when sampling started, so changes made while sampling do not matter.
        /// </summary>
        private void CalcAndFreeCPS()
        {
            // Counts the snapshot's parameters per port and frees count/reservedRate on each. For
            // example, three parameters on one port with reservedRate 0.5 give reqTime 2 and free
            // 6, the amount reserved at start.
            Dictionary<string, int> ports = new Dictionary<string, int>();
            double reqTime = 1.0 / reservedRate;
            foreach (WatchedParam wp in reservedWatched)
            {
                int pCount;
                string name = Ch.Devices[wp.Device].PortName;
                if (ports.TryGetValue(name, out pCount))
                {
                    ports[name] = pCount + 1;
                }
                else
                {
                    ports.Add(name, 1);
                }
            }
            foreach (var kvp in ports)
            {
                Ch.Ports[kvp.Key].FreeCPS(kvp.Value * reqTime);
            }
        }
        private Dictionary<string, int> getChartCPSSum()
        {
            // Counts the parameters now in Watched per port name, found through each parameter's
            // device. An empty Watched gives an empty map.
            Dictionary<string, int> ports = new Dictionary<string, int>();
            foreach (WatchedParam wp in Watched)
            {
                int pCount;
                string name = Ch.Devices[wp.Device].PortName;
                if (ports.TryGetValue(name, out pCount))
                {
                    ports[name] = pCount + 1;
                }
                else
                {
                    ports.Add(name, 1);
                }
            }
            return ports;
        }
        /// <summary>
        /// Builds "[port]:load%  " for each port, where load is count*(1/SampleRate)*100/PortCPS
        /// rounded to one decimal. Two parameters on port P with SampleRate 0.5 and PortCPS 20 give
        /// 2*2*100/20 = 20, so "[P]:20%  ". An empty map gives an empty string.
        /// </summary>
        private string getChartCPSSumString(Dictionary<string, int> ports, int addRemoveWatchedReg = 2)
        {
            string cpsString = "";
            double reqTime = 1.0 / SampleRate;
    
            foreach (var kvp in ports)
            {
                IPortBase port = Ch.Ports[kvp.Key];
                cpsString += "[" + kvp.Key + "]:";
                cpsString += Math.Round((kvp.Value * reqTime * 100.00 / port.PortCPS), 1).ToString() + "%  ";
            }
            return cpsString;
        }


        /// <summary>
        /// Reserves per port, all or nothing. Ports already reserved in this call are tracked in
        /// ports; on the first refusal they are freed again and the refusing port is returned. With
        /// A:2 and B:1 at SampleRate 1, A reserves 2, B refuses 1, A frees 2 and warningPort is B.
        /// An empty Watched reserves nothing and succeeds.
        /// </summary>
        private bool CalcAndReserveCPS(out string warningPort)
        {
            Dictionary<string, int> ports = new Dictionary<string, int>();
            double reqTime = 1.0 / SampleRate;
            warningPort = "";
            foreach (var kvp in getChartCPSSum())
            {
                if (!Ch.Ports[kvp.Key].ReserveCPS(kvp.Value * reqTime))
                {
                    warningPort = kvp.Key;
                    foreach (var rev in ports)
                    {
                        Ch.Ports[rev.Key].FreeCPS(rev.Value * reqTime);
                    }
                    return false;
                }
                ports.Add(kvp.Key, kvp.Value);
            }
            return true;
        }

        /// <summary>
        /// The reservation comes first; on refusal a modal alert names the port and nothing else
        /// changes.
        /// </summary>
        private void EnableSampling()
        {
            string portName;
            if (!CalcAndReserveCPS(out portName))
            {
                DialogFactory.Alert("Can't start parameters logging - port["+portName+"] bandwidth oversubscription\n\r Remove some parameters and try again."
                    , "WARNING").Show("RootDialog", 400).WaitWithPumping();
                return;
            }
            // The snapshot is taken only after the reservation succeeded, so CalcAndFreeCPS later
            // frees exactly what was reserved, even if Watched or SampleRate change meanwhile.
            reservedWatched = Watched.ToList();
            reservedRate = SampleRate;
            // Replies are handled on the UI thread, and only those whose caller id is the
            // "ChartsMod" set by OnTimedEvent reach Received. The false argument makes Prism hold
            // the subscriber by a weak reference.
            Ea.GetEvent<ModbusEvent>().Subscribe(Received, ThreadOption.UIThread, false, (m) => m.CallerId == "ChartsMod");
            // One-shot timer: the first round starts SampleRate seconds from now, and OnTimedEvent
            // rearms it after each round.
            aTimer = new Timer(SampleRate * 1000);
            aTimer.Elapsed += OnTimedEvent;
            aTimer.AutoReset = false;
            aTimer.Enabled = true;
            isSamplingActive = true;
            aTimer.Start();
        }
        private void WindowClosed(AppData ad)
        {
        }

        /// <summary>
        /// Runs on the UI thread once for each matching reply.
        /// </summary>
        private void Received(MsgData mev)
        {
            ChartPoint cp;
            // The parameter is found by device and register, as positions in Watched move when a
            // parameter is removed; a reply for a parameter no longer watched is dropped.
            WatchedParam wp = Watched.FirstOrDefault(x => x.Device == mev.deviceId && x.ParamID == mev.regAddr);
            if (wp == null)
                return;
            if (mev.Result == CommOperResult.Done)
            {
                // Scale counts decimal places, so the raw word is multiplied by 10^-Scale. With
                // Scale 2, raw 1234 gives 12.34. When Signed is set, the word is first cast to
                // short, so raw 65535 gives -1 and then -0.01.
                double scale = (wp.Scale != 0) ? (float)Math.Pow(10, -wp.Scale) : 1;
                double v = wp.Signed ? scale * (short)mev.val[0] : scale * mev.val[0];
                // LastValue and SampleTime change only on a good reply; a failed read keeps the
                // last value shown.
                wp.LastValue = v;
                wp.SampleTime = mev.GotAnswerTime;
                cp = new ChartPoint() { SampleTime = mev.GotAnswerTime, Val = v };
            }
            else
            {
                // A failed read still makes a point, with NaN, so the line shows a gap at that
                // time.
                cp = new ChartPoint() { SampleTime = mev.GotAnswerTime, Val = Double.NaN };
            }

            ChartPointDressed chpd = new ChartPointDressed()
            {
                cp = cp,
                chartID = wp.Device + "|" + wp.ParamID.ToString()
            };
            // The point is queued instead of added to the line, so OnTimedEvent redraws the chart
            // in batches.
            pointsBuffer.Enqueue(chpd);
        }

        /// <summary>
        /// Empties every line and the sample counter but keeps the watched parameters, series and
        /// axes; points still queued are drawn at the next flush.
        /// </summary>
        private void ClearData()
        {
            foreach (KeyValuePair<string, ChartLine> obj in ChData.ChartData)
            {
                obj.Value.Line.Clear();
            }
            SamplesCount = 0;
        }

        /// <summary>
        /// Starts with the chooser hidden, an empty Watched, all ten colors free and sampling off.
        /// </summary>
        public ChartsViewModel(ICommunicationHub ch, IEventAggregator ea)
        {

            Ch = ch;
            Ea = ea;
            Watched = new ObservableCollection<WatchedParam>();
            // One round per second until the user sets another rate; 0 would stop sampling from starting.
            sampleRate = 1;
            AddWatchedRegCommand = new DelegateCommand(AddWatchedRegGUI);
            HideChooserCommand = new DelegateCommand(HideChooser);
            ShowChooserCommand = new DelegateCommand(ShowChooser);
            ExportToExcelCommand = new DelegateCommand(ExportToExcel);
            SaveSetCommand = new DelegateCommand(SaveSet);
            LoadSetCommand = new DelegateCommand(LoadSet);
            ExportToGraphicCommand = new DelegateCommand(ExportToGraphic);
            RemoveParamCommand = new DelegateCommand(RemoveParam);
            ClearDataCommand = new DelegateCommand(ClearData);
            HideChooser();
            rnd = new Random();
            chData = new ChartsData();
            colorsTab = new LineColor[10];
            colorsTab[0] = new LineColor() { color = "Aqua", used = false };
            colorsTab[1] = new LineColor() { color = "Brown", used = false };
            colorsTab[2] = new LineColor() { color = "YellowGreen", used = false };
            colorsTab[3] = new LineColor() { color = "DeepPink", used = false };
            colorsTab[4] = new LineColor() { color = "DarkGreen", used = false };
            colorsTab[5] = new LineColor() { color = "Gold", used = false };
            colorsTab[6] = new LineColor() { color = "BlueViolet", used = false };
            colorsTab[7] = new LineColor() { color = "Silver", used = false };
            colorsTab[8] = new LineColor() { color = "Red", used = false };
            colorsTab[9] = new LineColor() { color = "PeachPuff", used = false };
            pointsBuffer = new ConcurrentQueue<ChartPointDressed>();
            this.Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
        ~ChartsViewModel()
        {
            
        }

        /// <summary>
        /// Hands out the first free color and marks it used. When all ten are taken it returns
        /// "Black", which is not in the table, so freeColor later ignores it.
        /// </summary>
        string findColor()
        {
            foreach (LineColor lc in colorsTab)
            {
                if (!lc.used)
                {
                    lc.used = true;
                    return lc.color;
                }
             }
            return "Black";
        }

        /// <summary>
        /// Frees the first table entry with that name; a name not in the table is ignored.
        /// </summary>
        void freeColor(string ctf)
        {
            foreach (LineColor lc in colorsTab)
            {
                if (lc.color == ctf)
                {
                    lc.used = false;
                    return;
                }
            }
            return ;
        }


        #region Methods

        /// <summary>
        /// Gives the chooser the space and collapses the chart row, then preselects the first
        /// device when there is one.
        /// </summary>
        private void ShowChooser()
        {
            
            ChooserVisibility = "Visible";
            ChartVisibility = "Collapsed";
            ChooserHeight = "*";
            ChartHeight = "0";
            if (Ch.Devices.Keys.Any() && Ch.Devices.Keys.First() != null)
            {
                // Sets the field directly and raises the notification by hand, with the same
                // effect as the setter.
                selectedDevice = Ch.Devices.First();
                OnPropertyChanged("SelectedDevice");
            }
          
        }
        private void HideChooser()
        {
            
            ChartVisibility = "Visible";
            ChooserVisibility = "Collapsed";
            ChooserHeight = "0";
            ChartHeight = "*";
        }
        private void RemoveParam()
        {
            // A selection already removed is left alone, so its color, now maybe another
            // parameter's, stays taken.
            if (WatchedSelItem != null && Watched.Contains(WatchedSelItem))
            {
                 // Removal order: the series leaves the chart and the color returns to the table.
                 // The parameter then leaves Watched, so Received drops its later replies. Last,
                 // its line leaves ChData, so any of its points still queued are logged and
                 // dropped at the flush.
                 ThisChart.Series.Remove(WatchedSelItem.Serie);
                freeColor(WatchedSelItem.Color);
                Watched.Remove(WatchedSelItem);
                ChData.ChartData.Remove(WatchedSelItem.Device + "|" + WatchedSelItem.ParamID.ToString());
                // The load string follows the remaining parameters. A running reservation is left
                // as it was made, since CalcAndFreeCPS uses the snapshot.
                ChartCPSString = getChartCPSSumString(getChartCPSSum(), 1);
            }
        }
        /// <summary>
        /// Adds the parameters of a saved set to those already watched, without clearing them
        /// first.
        /// </summary>
        private void LoadSet()
        {
            try
            {
                var xs = new XmlSerializer();
                System.Windows.Forms.OpenFileDialog saveFileDialog = new System.Windows.Forms.OpenFileDialog();
                saveFileDialog.Filter = "Chart set(*.xcs)|*.xcs";
                saveFileDialog.CheckFileExists = true;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    using (var sw = new FileStream(saveFileDialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        ChartPersistencyData cpd = xs.Deserialize<ChartPersistencyData>(sw);
                        // The rate is set first, which refreshes the load string; the parameters
                        // are then added one by one.
                        SampleRate = cpd.sr;
                        foreach (WatchedParamPersistencyData wpp in cpd.pd)
                        {
                            DeviceData dd;
                            // Parameters of devices missing from Ch.Devices are skipped with a
                            // warning. The rest go through AddWatchedReg, so its limit of 10
                            // parameters applies.
                            if (Ch.Devices.TryGetValue(wpp.Device, out dd))
                            {
                                // The color is taken fresh from the table, as sets do not store
                                // colors. NdxInChart is the index the series will get when it is
                                // appended.
                                WatchedParam wp = new WatchedParam()
                                {
                                    Device = wpp.Device,
                                    ParamName = wpp.ParamName,
                                    ParamNum = wpp.ParamNum,
                                    Units = wpp.Units,
                                    ParamID = wpp.ParamID,
                                    Color = findColor(),
                                    Signed = wpp.Signed,
                                    Scale = wpp.Scale,
                                    LastValue = 0,
                                    AxisVisible = wpp.AxisVisible,
                                    DataVisible = wpp.DataVisible,
                                    NdxInChart = ThisChart.Series.Count,
                                    ParamMax = wpp.ParamMax,
                                    ParamMin = wpp.ParamMin,

                                };
                                AddWatchedReg(wp);
                            }
                            else
                            {
                                Ch.ShowNotification(NotifType.WARNING,"Device:"+wpp.Device+" not exists !!!");
                            }
                        }
                    }
                }

            }
            catch (Exception exs)
            {
                // Any failure, such as a missing or malformed file, is reported in a modal alert;
                // parameters added before the failure stay.
                DialogFactory.Alert("Error during loading device data:" + exs.Message, "ERROR").Show("RootDialog", 400).WaitWithPumping();
            }

        }

        /// <summary>
        /// Copies only what a set keeps: device, number, name, id, units, axis and data visibility,
        /// max, min, sign and scale. Color, last value and the series are not saved.
        /// </summary>
        List <WatchedParamPersistencyData> generateWatchedPersistencyList()
        {
            List<WatchedParamPersistencyData> resultList = new List<WatchedParamPersistencyData>();
            foreach (WatchedParam wp in Watched)
            {
                resultList.Add(new WatchedParamPersistencyData(  wp.Device,
                                                                 wp.ParamNum,
                                                                 wp.ParamName,
                                                                 wp.ParamID,
                                                                 wp.Units,
                                                                 wp.AxisVisible,
                                                                 wp.DataVisible,
                                                                 wp.ParamMax,
                                                                 wp.ParamMin,
                                                                 wp.Signed,
                                                                 wp.Scale));
            }
            return resultList;


        }

        void SaveSet()
        {
            try
            {
                
                var settings = new XmlSerializerSettings()
                {
                    Indent = true,
                    OmitXmlDeclaration = true,
                };
               
                var xs = new XmlSerializer( settings);
                var wpd = generateWatchedPersistencyList();
                // Each device name appears once here and goes into the saved file's name.
                string[] distinctNames = wpd.Select(x => x.Device).Distinct().ToArray();
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "Chart set(*.xcs)|*.xcs";
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    String fileName = saveFileDialog.FileName;
                    // For example, with devices D1 and D2 and set.xcs chosen in a folder, the file
                    // saved in that folder is D1_D2-set.xcs; with no parameters it is -set.xcs.
                    fileName = Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar.ToString() +  String.Join("_", distinctNames) + "-" + Path.GetFileName(fileName);
                    // FileMode.Create overwrites an existing file of that name.
                    using (var sw = new FileStream(fileName, FileMode.Create))
                    {
                        ChartPersistencyData cpd = new ChartPersistencyData(SampleRate, wpd);
                        xs.Serialize(sw, cpd);
                    }
                }

            }
            catch (Exception exs)
            {
                // Errors go through Ch.ShowMessage, not the modal alert LoadSet uses.
                Ch.ShowMessage("ERROR", "Error during saving devices data:" + exs.Message);

            }
        }

        /// <summary>
        /// Does nothing when no parameter is watched.
        /// </summary>
        private void ExportToExcel()
        {
            if (ChData.ChartData.Count > 0)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    using (var package = new ExcelPackage())
                    {

                        // One worksheet per line, named by its "Device|ParamID" key and filled
                        // from the ChartPoint objects' properties. The workbook is built before
                        // the file is chosen and is dropped if the dialog is cancelled.
                        foreach (KeyValuePair <string, ChartLine> cl in ChData.ChartData)
                        {
                            package.Workbook.Worksheets.Add(cl.Key).Cells.LoadFromCollection(cl.Value.Line);
                        }

                        var sfd = new System.Windows.Forms.SaveFileDialog();
                        sfd.Filter = "Excel(*.xlsx)|*.xlsx|All files (*.*)|*.*";

                        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            package.SaveAs(new FileInfo(sfd.FileName));
                            Ch.ShowNotification(NotifType.INFO, "Data Successfully exported to: " + sfd.FileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ch.ShowNotification(NotifType.ERROR, ex.Message);
                }
                finally
                {
                    // The wait cursor is cleared whatever happens.
                    Mouse.OverrideCursor = null;
                }
            }

        }
        private void ExportToGraphic()
        {
            System.Windows.Forms.SaveFileDialog svg = new System.Windows.Forms.SaveFileDialog();
            svg.Filter = "Bitmap(*.bmp)|*.bmp|JPEG(*.jpg,*.jpeg)|*.jpg;*.jpeg|Gif (*.gif)|*.gif|PNG(*.png)|*.png|TIFF(*.tif,*.tiff)|*.tif|All files (*.*)|*.*";
            if (svg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {

                    // OpenFile creates or truncates the chosen file before the chart is encoded
                    // into it.
                    using (Stream stream = svg.OpenFile())
                    {

                        // The encoder follows the chosen filter; "All files" saves PNG.
                        BitmapEncoder[] encoders = { new BmpBitmapEncoder(), new JpegBitmapEncoder(), new GifBitmapEncoder(), new PngBitmapEncoder(), new TiffBitmapEncoder(), new PngBitmapEncoder() };
                        // FilterIndex is 1-based, hence the -1: the fourth filter, PNG, picks
                        // encoders[3].
                        ThisChart.Save(stream, encoders[svg.FilterIndex - 1]);
                        Ch.ShowNotification(NotifType.INFO, "Image Successfully saved to: " + svg.FileName);
                    }
                }

                catch (Exception ex)
                {
                    Ch.ShowNotification(NotifType.ERROR, ex.Message);
                }

            }
        }

      
        /// <summary>
        /// Adds the register selected in the chooser, for the device selected there; nothing
        /// happens when no register is selected.
        /// </summary>
        public void AddWatchedRegGUI()
        {
            if (SelectedRegister.Value != null)
            {
                WatchedParam wp = null;
                try
                {
                    DeviceRegister sr = SelectedRegister.Value;
                    // MaxVal and MinVal are already in displayed units, like the sample values in
                    // Received, so the axis range takes them as they are.
                    wp = new WatchedParam()
                    {
                        Device = SelectedDevice.Value.DeviceName,
                        ParamName = sr.ParName,
                        ParamNum = sr.GroupPar,
                        Units = sr.UnitsSI,
                        ParamID = (ushort)sr.Id,
                        Color = findColor(),
                        Signed = sr.IsSigned,
                        Scale = sr.DotPlace,
                        LastValue = 0,
                        AxisVisible = false,
                        DataVisible = true,
                        NdxInChart = ThisChart.Series.Count,
                        ParamMax = sr.MaxVal,
                        ParamMin = sr.MinVal,
                };
                    
                    // Failures are swallowed here; if the parameter was built, its color goes back
                    // to the table.
                    AddWatchedReg(wp);
                }
                catch (Exception)
                {
                    if (wp != null) freeColor(wp.Color);
                }
                
            }
        }

        /// <summary>
        /// Adds the parameter only while fewer than 10 are watched, matching the ten colors.
        /// </summary>
        public void AddWatchedReg(WatchedParam wp)
        {

            if (Watched.Count < 10)
            {
                try
                {
                    // This is the same "Device|ParamID" key Received puts on points, so flushed
                    // points find this line.
                    String cID = wp.Device + "|" + wp.ParamID.ToString();
                    ChData.ChartData.Add(cID, new ChartLine());
                    Watched.Add(wp);
                    // The series reads the line directly, so points added at each flush appear
                    // without rebinding; sorting and animation are off.
                    FastLineSeries lineSeries = new FastLineSeries()
                    {
                        ItemsSource = ChData.ChartData[cID].Line,
                        XBindingPath = "SampleTime",
                        YBindingPath = "Val",
                        ListenPropertyChange = true,
                        Label = wp.ParamName + " ("+wp.ParamNum+")",
                        
                        Interior = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(wp.Color)),
                        EnableAnimation = false,
                        
                        IsSortData = false

                    };
                    LabelStyle style = new LabelStyle() { FontSize = 11, Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(wp.Color))};
                    // Each parameter gets its own Y axis in its color, titled like the series,
                    // with the chart's "crosshair" resource as its crosshair label template.
                    var da = new NumericalAxis()
                    {
                        Header = lineSeries.Label,
                        FontSize = 12,
                        ShowGridLines = false,
                        LabelStyle = style,
                        Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(wp.Color)),
                        CrosshairLabelTemplate = thisChart.Resources["crosshair"] as DataTemplate,
                        EnableAutoIntervalOnZooming = true,
                        DeferredScrolling = true,
                        EnableScrollBar = true,
                        EnableScrollBarResizing = true,
                        RangePadding = NumericalPadding.None,
                        LabelFormat = "0.###",
                       
                        
                    };
                    lineSeries.YAxis = da;
                    // Two-way bindings tie the axis and series to the WatchedParam. AxisVisible
                    // shows the axis and its trackball info, and DataVisible shows the series.
                    // ParamMax, ParamMin and Interval drive the axis range and step, and changes
                    // on the axis are written back.
                    Binding axisVisBinding = new Binding()
                    {
                        Source = wp,
                        Path = new PropertyPath("AxisVisible"),
                        Mode = BindingMode.TwoWay,
                        Converter = new BooleanToVisibilityConverter()
                    };
                    Binding tbAxisVisBinding = new Binding()
                    {
                        Source = wp,
                        Path = new PropertyPath("AxisVisible"),
                        Mode = BindingMode.TwoWay,
                    };
                    Binding dataVisBinding = new Binding()
                    {
                        Source = wp,
                        Path = new PropertyPath("DataVisible"),
                        Mode = BindingMode.TwoWay,
                        Converter = new BooleanToVisibilityConverter()
                    };
                    Binding maxBinding = new Binding()
                    {
                        Source = wp,
                        Path = new PropertyPath("ParamMax"),
                        Mode = BindingMode.TwoWay,
                    };
                    Binding minBinding = new Binding()
                    {
                        Source = wp,
                        Path = new PropertyPath("ParamMin"),
                        Mode = BindingMode.TwoWay,
                    };
                    Binding intervalBinding = new Binding()
                    {
                        Source = wp,
                        Path = new PropertyPath("Interval"),
                        Mode = BindingMode.TwoWay,
                    };


                    lineSeries.YAxis.SetBinding(Syncfusion.UI.Xaml.Charts.ChartAxis.VisibilityProperty, axisVisBinding);
                    lineSeries.YAxis.SetBinding( Syncfusion.UI.Xaml.Charts.ChartAxis.ShowTrackBallInfoProperty, tbAxisVisBinding);
                    lineSeries.SetBinding(Syncfusion.UI.Xaml.Charts.ChartAxis.VisibilityProperty, dataVisBinding);
                    lineSeries.YAxis.SetBinding(Syncfusion.UI.Xaml.Charts.NumericalAxis.MaximumProperty, maxBinding);
                    lineSeries.YAxis.SetBinding(Syncfusion.UI.Xaml.Charts.NumericalAxis.MinimumProperty, minBinding);
                    lineSeries.YAxis.SetBinding(Syncfusion.UI.Xaml.Charts.NumericalAxis.IntervalProperty, intervalBinding);

                    // The series joins the chart last, after its axis and bindings are set; Serie
                    // keeps it for RemoveParam.
                    ThisChart.Series.Add(lineSeries);
                    
                    wp.Serie = lineSeries;
                }
                catch(Exception)
                {
                    // On failure the color goes back to the table; the load string below is
                    // refreshed either way.
                    if (wp != null) freeColor(wp.Color);
                }
                ChartCPSString = getChartCPSSumString(getChartCPSSum(), 0);
            }
            else {
                Ch.ShowNotification(NotifType.INFO,"Maximum 10 parameters can be watched !");
            }
        }

        #endregion

        #region Filter Methods

        /// <summary>
        /// Ignores a null parameter; otherwise it stores the parameter's text as FilterText and
        /// calls filterChanged.
        /// </summary>
        private void TextChangeEvent(object pram)
        {
            if (pram != null)
            {
                FilterText = pram.ToString();
                filterChanged();
            }
        }

        /// <summary>
        /// Decides whether one chooser item, a register keyed by number, passes the filter. Empty
        /// text passes every register. Numeric text with a chosen column runs a numeric comparison,
        /// turning a string condition into Equals. "All Columns" does a case-insensitive substring
        /// search of GroupPar, ParName and ParDescription. Other text with a chosen column runs a
        /// string comparison, turning a numeric condition into Contains. An item with no register
        /// never passes.
        /// </summary>
        public bool FilerRecords(object o)
        {
            double numValue;
            bool result = Double.TryParse(FilterText, out numValue);
            KeyValuePair<int, DeviceRegister> rr = (KeyValuePair<int, DeviceRegister>)o;
            var rr1 = rr.Value;
            // If search string is empty then return all records
            if (rr1!=null && FilterText.Equals(""))
                return true;
            else
            {
                if (rr1 != null)
                {
                    // Filter serach in specified Textbox text
                    if (result == true && !FilterOption.Equals("All Columns"))
                    {
                        // For example, column Id with text "12" turns condition Contains into
                        // Equals and matches registers whose Id is 12. Setting FilterCondition
                        // notifies the view of the switch.
                        if (FilterCondition == null || FilterCondition.Equals("Contains") || FilterCondition.Equals("StartsWith") || FilterCondition.Equals("EndsWith"))
                        {
                            FilterCondition = "Equals";
                        }
                        return MakeNumericFilter(rr1, FilterOption, FilterCondition);
                    }
                    else if (FilterOption.Equals("All Columns"))
                    {
                        if (
                                rr1.GroupPar.ToLower().Contains(FilterText.ToLower())
                             || rr1.ParName.ToLower().Contains(FilterText.ToLower())
                             || rr1.ParDescription.ToLower().Contains(FilterText.ToLower())
                            )
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        // For example, column ParName with text "temp" turns condition GreaterThan
                        // into Contains.
                        if (FilterCondition == null || FilterCondition.Equals("Equals") || FilterCondition.Equals("LessThan") || FilterCondition.Equals("GreaterThan") || FilterCondition.Equals("NotEquals"))
                        {
                            FilterCondition = "Contains";
                        }
                        return MakeStringFilter(rr1, FilterOption, FilterCondition);
                    }
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Reads the named column of the register by reflection and lowercases it and the search
        /// text. It then calls the string method named by condition, such as StartsWith, on the
        /// column text with the search text as argument; the first method found with that name is
        /// the one invoked.
        /// </summary>
        private bool MakeStringFilter(DeviceRegister o, string option, string condition)
        {
            Type Rec = o.GetType();

            PropertyInfo P_Info = Rec.GetProperty(option);

            var columnValue = P_Info.GetValue(o, null);
            // Make Case insensitive to search 

            columnValue = columnValue.ToString().ToLower();

            string SearchText = FilterText.ToLower();

            MethodInfo[] SearchMethod = typeof(string).GetMethods();

            if (SearchMethod.Count() == 0)
                return false;

            var value = SearchMethod.FirstOrDefault(method => method.Name == condition).Invoke(columnValue, new object[] { SearchText });
            return (bool)value;
        }

        /// <summary>
        /// Compares only columns whose value parses as a number; other columns, and any condition
        /// not listed, give false. FilterText was already parsed in FilerRecords. For example, Id
        /// 15 with text "10" passes GreaterThan and NotEquals and fails Equals and LessThan.
        /// </summary>
        private bool MakeNumericFilter(DeviceRegister o, string option, string condition)
        {
            Type Rec = o.GetType();

            PropertyInfo P_Info = Rec.GetProperty(option);

            var columnValue = P_Info.GetValue(o, null);
            double result;
            if (Double.TryParse(columnValue.ToString(), out result) == true)
            {
                // Make Filter on Numeric Columns 

                switch (condition)
                {
                    case "Equals":
                        if (Convert.ToDouble(columnValue) == Convert.ToDouble(FilterText))
                            return true;
                        break;

                    case "GreaterThan":
                        if (Convert.ToDouble(columnValue) > Convert.ToDouble(FilterText))
                            return true;
                        break;

                    case "LessThan":
                        if (Convert.ToDouble(columnValue) < Convert.ToDouble(FilterText))
                            return true;
                        break;

                    case "NotEquals":
                        if (Convert.ToDouble(FilterText) != Convert.ToDouble(columnValue))
                            return true;
                        break;

                }
            }

            return false;
        }
        #endregion
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler first, so a handler removed between the check and the call cannot
        /// lead to a null call.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs ev = new PropertyChangedEventArgs(propertyName);
                handler(this, ev);
            }
        }

        /// <summary>
        /// Runs once per round on a timer thread, not the UI thread.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            int idx = 0;
            DateTime dtSend = DateTime.Now;
            try
            {
                // One read per watched parameter. A send Ch does not accept counts against that
                // parameter but does not stop the round.
                foreach (WatchedParam wp in Watched)
                {
                    {
                        // idx is the parameter's position in Watched and comes back as the reply's
                        // tag; Received finds the parameter by device and register. The
                        // "ChartsMod" caller id is what the subscription filter in EnableSampling
                        // matches.
                        MsgData mes = new MsgData(wp.Device, "ChartsMod", CommOperType.READ, rnd.Next(), wp.ParamID, 1, idx, true, 0);
                        var rez = _ch.ExecSingleOperation(mes);
                        if (rez != TransmissionResult.SUCCESS)
                        {
                            wp.UnsuccessfullTransmitions++;
                        }
                    }
                    idx++;
                }
                // idx ends as the number of reads sent, so SamplesCount grows by that count.
                SamplesCount = SamplesCount + idx;

                // Flushes only when more than 500 ms have passed since the last flush. With
                // SampleRate 0.1, rounds come every 100 ms and about every sixth one flushes.
                if ((dtSend - LastRefreshTime).TotalMilliseconds > 500) // difference in milliseconds
                {
                    
                    LastRefreshTime = dtSend;
                    // Invoke waits for the UI thread, which owns the chart; Background priority
                    // lets input and rendering go first.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                       delegate ()
                        {
                            thisChart.BeginInit();
                            // BeginInit and suspended notifications make the whole batch redraw
                            // once, not once per point.
                            thisChart.SuspendSeriesNotification();
                            // Only the points present now are taken; those queued meanwhile wait
                            // for the next flush.
                            int pCount = pointsBuffer.Count;
                            while (pCount-- >0)
                            {
                                ChartPointDressed cpd;
                                if (pointsBuffer.TryDequeue(out cpd))
                                {
                                    try
                                    {
                                        ChData.ChartData[cpd.chartID].Line.Add(cpd.cp);
                                    }
                                    catch (KeyNotFoundException kex)
                                    {
                                        // A point whose parameter was removed has no line left, so
                                        // it is logged and dropped.
                                        Logger.Warn("SystemException:" + kex.Message);
                                    }
                                }
                            }
                            thisChart.ResumeSeriesNotification();
                            thisChart.EndInit();
                        }
                    ));
                }

                // The limit leaves headroom under int.MaxValue (2,147,483,647), as each round adds
                // at most ten.
                if (samplesCount < 2000000000)
                {
                    // Keeps round starts SampleRate seconds apart by waiting the span minus the
                    // round's own time: a 500 ms span with a 120 ms round gives a 380 ms wait. A
                    // round of 500 ms or more clamps the wait to 1 ms, so the next round starts
                    // almost at once.
                    double span = SampleRate * 1000.0;
                    double tmdiff = (DateTime.Now - dtSend).TotalMilliseconds;
                    if (tmdiff >= span)
                    {
                        tmdiff = span - 1;
                    }
                    aTimer.Interval = span - tmdiff;
                    aTimer.Start();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
                    {
                        _ch.ShowNotification(NotifType.INFO, "Maximum samples count (2b) reached, sampling automatically disabled");
                        // On the UI thread, as DisableSampling changes the chart's lines. It frees
                        // the reserved bandwidth and disposes this timer.
                        IsSamplingActive = false;
                    }));
                }

            }
            catch (Exception exc)
            {
                // A round cut short, such as by a parameter added or removed during it, is
                // rearmed with the last interval, so sampling goes on.
                Logger.Warn("Exception:" + exc.Message);
                aTimer.Start();
            }


        }
    }
}
