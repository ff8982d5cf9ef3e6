using Microsoft.Practices.Unity;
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

namespace PortModule.ViewModels
{
    /// <summary>
    /// One sample: the time it was taken and its value.
    /// </summary>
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
    /// Pairs a point with the ID of the chart it belongs to.
    /// </summary>
    public class ChartPointDressed
    {//before being sent to GUI...
        public ChartPoint cp;
        public string chartID;
    }

    public class ChartLine : INotifyPropertyChanged
    {
        
        ObservableCollection<ChartPoint> line;
        /// <summary>
        /// The empty handler keeps the event non-null, so it can be raised with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public ChartLine()
        {
            line = new ObservableCollection<ChartPoint>();
        }

        public ObservableCollection<ChartPoint> Line
        {
            get { return line; }
            // Only replacing the collection raises "Line". Adding or removing points is reported
            // by the ObservableCollection itself.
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
        /// <summary>
        /// Keyed by chart ID. Adding or removing entries raises no notification; only assigning a
        /// new dictionary does.
        /// </summary>
        Dictionary<String, ChartLine> chartData;
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public ChartsData()
        {
            chartData = new Dictionary<String, ChartLine>();
        }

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

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // value must be a bool. Null or any other type throws on this unboxing cast.
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            // Collapsed rather than Hidden, so a false value also frees the element's layout
            // space.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both Hidden and Collapsed convert back to false. value must be a Visibility.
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
}
