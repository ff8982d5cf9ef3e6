/*
 * Holds one watched SCADA parameter as a bindable object, combining identity and display settings
 * (device, number, name, ID, units, format, on/off images) with live readings. Only CurVal,
 * PrevVal, CurValTxt, FormatStr and SampleTime raise PropertyChanged when set, so bindings refresh
 * only for those, and the other setters change values silently. The live readings and the
 * transmission counter are marked XmlIgnore, which leaves the descriptive settings for XML
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Common;

namespace PortModule.ViewModels
{
    public class WatchedScadaParam : INotifyPropertyChanged
    {
        private string device;
        private string paramNum;
        private string paramName;
        private ushort paramID;
        private bool bit;
        private Image imageON;
        private Image imageOFF;
        /// <summary>
        /// This counter is neither notified nor serialized, and it starts at zero on each new
        /// instance.
        /// </summary>
        private int unsuccessfullTransmitions = 0;
        private double curVal = 0.0;
        private double prevVal = 0.0;
        private string curValTxt;
        private string formatStr;
        private string units;
        /// <summary>
        /// Internal, so code in this assembly can read and write this raw 16-bit value directly,
        /// with no change notification.
        /// </summary>
        internal ushort origVal = 0;
        private DateTime sampleTime;

        /// <summary>
        /// Starting with an empty delegate lets the event be raised safely before anyone
        /// subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate {  };

        public string Device
        {
            get { return device; }
            set { device = value; }
        }
        public string ParamNum
        {
            get { return paramNum; }
            set { paramNum = value; }
        }
        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }
        public ushort ParamID
        {
            get { return paramID; }
            set { paramID = value; }
        }
        public bool Bit
        {
            get { return bit; }
            set { bit = value; }
        }
        public Image ImageON
        {
            get { return imageON; }
            set { imageON = value; }
        }
        public Image ImageOFF
        {
            get { return imageOFF; }
            set { imageOFF = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int UnsuccessfullTransmitions
        {
            get { return unsuccessfullTransmitions; }
            set { unsuccessfullTransmitions = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double CurVal
        {
            get { return curVal; }
            set
            {
                curVal = value;
                NotifyPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double PrevVal
        {
            get { return prevVal; }
            set
            {
                prevVal = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The display text is kept apart from CurVal, so setting one does not update the other.
        /// </summary>
        public string CurValTxt
        {
            get { return curValTxt; }
            set
            {
                curValTxt = value;
                NotifyPropertyChanged();
            }
        }

        public string FormatStr
        {
            get { return formatStr; }
            set
            {
                formatStr = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike FormatStr, changing Units raises no notification, so a bound view keeps the old
        /// text.
        /// </summary>
        public string Units
        {
            get { return units; }
            set
            {
                units = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. sampleTime starts as default
        /// DateTime, which is DateTime.MinValue, until SampleTime is assigned.
        /// </summary>
        public WatchedScadaParam()
        {
            sampleTime = new DateTime();
        }
        /// <summary>
        /// This constructor does not chain to the parameterless one. The NonStdDomain lists and
        /// ParType strings stay null, and CurVal and PrevVal start at 0.0.
        /// </summary>
        public WatchedScadaParam (string device, string paramNum, string paramName, ushort paramID, string units, bool signed, int scale)
        {
            Device = device;
            ParamNum = paramNum;
            ParamName = paramName;
            ParamID = paramID;
            Units = units;
            Signed = signed;
            Scale = scale;
        }

        [System.Xml.Serialization.XmlIgnore]
        public DateTime SampleTime
        {
            get { return sampleTime; }
            set
            {
                sampleTime = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// These setters are internal, so only code in this assembly can assign them.
        /// </summary>
        public bool Signed { get; internal set; }
        public int Scale { get; internal set; }
        public List<DevRegEnumPair> NonStdDomainExt { get; internal set; }
        public List<DevRegEnumPair> NonStdDomain { get; internal set; }
        public string ParType { get; internal set; }
        public string ExtendedParType { get; internal set; }

        // INotifyPropertyChanged implementation
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // [CallerMemberName] fills propertyName with the calling property's name, so this must
            // be called directly from a setter; called from a helper, it would report the helper's
            // name instead.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
