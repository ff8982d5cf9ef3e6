/*
 * Models a register plotted on a chart, together with its saved forms. WatchedParam is the live
 * object: the values the chart and the watched list redraw from notify on change, while identity
 * and styling are plain properties. WatchedParamPersistencyData copies the subset kept in a chart
 * set file, and ChartPersistencyData groups a list of them with the sample rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.UI.Xaml.Charts;

namespace PortModule.ViewModels
{
    /// <summary>
    /// Tells the charts view that the register filter text changed.
    /// </summary>
    public delegate void FilterChanged();

    /// <summary>
    /// One register watched on the chart. What the chart and the watched list bind to raises
    /// PropertyChanged.
    /// </summary>
    public class WatchedParam : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields of the notifying properties below; writing a field directly skips the
        /// notification.
        /// </summary>
        private double lastValue;
        private DateTime sampleTime;
        private bool axisVisible;
        private bool dataVisible;
        private double paramMax;
        private double paramMin;
        private double? interval;

        /// <summary>
        /// Starts with an empty handler, so the event is never null even when nothing subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Plain auto-properties: changing one after the item is bound does not update the view.
        /// </summary>
        public string Device { get; set; }
        public string ParamNum { get; set; }
        public string ParamName { get; set; }
        public ushort ParamID { get; set; }
        public string Units { get; set; }
        public string Color { get; set; }
        public bool Signed { get; set; }
        public int Scale { get; set; }
        public int NdxInChart { get; set; }
        public int UnsuccessfullTransmitions { get; set; }
        /// <summary>The line drawn for this register, so it can be taken off the chart.</summary>
        public FastLineSeries Serie { get; set; }

        /// <summary>
        /// Every setter below raises PropertyChanged, even when the new value equals the old one.
        /// </summary>
        public double LastValue
        {
            get { return lastValue; }
            set { lastValue = value; NotifyPropertyChanged(); }
        }
        public DateTime SampleTime
        {
            get { return sampleTime; }
            set { sampleTime = value; NotifyPropertyChanged(); }
        }
        public bool AxisVisible
        {
            get { return axisVisible; }
            set { axisVisible = value; NotifyPropertyChanged(); }
        }
        public bool DataVisible
        {
            get { return dataVisible; }
            set { dataVisible = value; NotifyPropertyChanged(); }
        }
        public double ParamMax
        {
            get { return paramMax; }
            set { paramMax = value; NotifyPropertyChanged(); }
        }
        public double ParamMin
        {
            get { return paramMin; }
            set { paramMin = value; NotifyPropertyChanged(); }
        }
        /// <summary>Null lets the axis choose its own interval.</summary>
        public double? Interval
        {
            get { return interval; }
            set { interval = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property, so setting LastValue raises
        /// PropertyChanged with "LastValue".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The saved form of a WatchedParam in a chart set file.
    /// </summary>
    public class WatchedParamPersistencyData
    {
        /// <summary>
        /// Leaves every property at its default, so an instance can be made empty and filled
        /// afterwards.
        /// </summary>
        public WatchedParamPersistencyData()
        {
        }

        /// <summary>
        /// Takes only the saved subset: Color, NdxInChart, Interval, LastValue, SampleTime,
        /// UnsuccessfullTransmitions and Serie of a WatchedParam have no place here.
        /// </summary>
        public WatchedParamPersistencyData(string device, string paramNum, string paramName, ushort paramID, string units,
            bool axisVisible, bool dataVisible, double paramMax, double paramMin, bool signed, int scale)
        {
            Device = device;
            ParamNum = paramNum;
            ParamName = paramName;
            ParamID = paramID;
            Units = units;
            AxisVisible = axisVisible;
            DataVisible = dataVisible;
            ParamMax = paramMax;
            ParamMin = paramMin;
            Signed = signed;
            Scale = scale;
        }

        public string Device { get; set; }
        public string ParamNum { get; set; }
        public string ParamName { get; set; }
        public ushort ParamID { get; set; }
        public string Units { get; set; }
        public bool AxisVisible { get; set; }
        public bool DataVisible { get; set; }
        public double ParamMax { get; set; }
        public double ParamMin { get; set; }
        public bool Signed { get; set; }
        public int Scale { get; set; }
    }

    /// <summary>
    /// A chart set file: the sample rate and the watched registers.
    /// </summary>
    public class ChartPersistencyData
    {
        public double sr;
        public List<WatchedParamPersistencyData> pd;

        /// <summary>
        /// Starts with an empty list rather than null, so entries can be added at once.
        /// </summary>
        public ChartPersistencyData()
        {
            pd = new List<WatchedParamPersistencyData>();
        }

        /// <summary>
        /// Keeps the given list itself, not a copy, so later changes to that list show in this
        /// object.
        /// </summary>
        public ChartPersistencyData(double sr, List<WatchedParamPersistencyData> pd)
        {
            this.sr = sr;
            this.pd = pd;
        }
    }
}
