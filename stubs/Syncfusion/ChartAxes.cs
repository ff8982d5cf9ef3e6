// Stands in for Syncfusion's chart axes (ChartAxis, NumericalAxis, DateTimeAxis) and their bounds event.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    public struct DoubleRange
    {
        public DoubleRange(double start, double end) { Start = start; End = end; }
        public double Start { get; }
        public double End { get; }
        public double Delta => End - Start;
    }

    /// <summary>
    /// These arguments are empty here, while Syncfusion's carry NewRange and OldRange, so handlers
    /// in this stub must read VisibleRange from the sending axis.
    /// </summary>
    public class ChartAxisBoundsEventArgs : EventArgs
    {
    }

    public class LabelStyle
    {
        public double FontSize { get; set; } = 11;
        public Brush Foreground { get; set; }
    }

    public enum NumericalPadding { Auto, None }

    public enum DateTimeIntervalType { Auto, Seconds, Minutes, Hours, Days }

    /// <summary>
    /// An axis of an SfChart. The chart gives it the range of the data it shows; the axis picks its
    /// visible range and label interval and raises AxisBoundsChanged when the range moves.
    /// </summary>
    public abstract class ChartAxis : Control
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ChartAxis));
        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(ChartAxis), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowTrackBallInfoProperty = DependencyProperty.Register("ShowTrackBallInfo", typeof(bool), typeof(ChartAxis));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        public bool ShowTrackBallInfo
        {
            get { return (bool)GetValue(ShowTrackBallInfoProperty); }
            set { SetValue(ShowTrackBallInfoProperty, value); }
        }

        /// <summary>
        /// LabelStyle, LabelFormat and the flags below are plain properties here, not dependency
        /// properties as in Syncfusion, so XAML can set them but cannot bind them. Nothing reads
        /// the zoom, deferred-scrolling or scroll-bar flags, so no axis scroll bar appears.
        /// </summary>
        public LabelStyle LabelStyle { get; set; }
        public string LabelFormat { get; set; }
        public DataTemplate CrosshairLabelTemplate { get; set; }
        public bool EnableAutoIntervalOnZooming { get; set; }
        public bool DeferredScrolling { get; set; }
        public bool EnableScrollBar { get; set; }
        public bool EnableScrollBarResizing { get; set; }

        public event EventHandler<ChartAxisBoundsEventArgs> AxisBoundsChanged;

        public DoubleRange VisibleRange { get; private set; }

        /// <summary>Distance between labels, in the axis' interval units.</summary>
        internal double VisibleInterval { get; private set; }

        internal SfChart Owner { get; set; }

        /// <summary>Distance between labels in data units.</summary>
        internal virtual double LabelStep => VisibleInterval;

        internal void SetDataRange(DoubleRange data)
        {
            DoubleRange range = ChooseRange(data);
            VisibleInterval = ChooseInterval(range);
            if (range.Start != VisibleRange.Start || range.End != VisibleRange.End)
            {
                VisibleRange = range;
                AxisBoundsChanged?.Invoke(this, new ChartAxisBoundsEventArgs());
            }
        }

        internal abstract string LabelText(double value);

        protected virtual DoubleRange ChooseRange(DoubleRange data) => data;

        /// <summary>
        /// This aims at about five labels whatever the axis' length on screen, while Syncfusion
        /// bases its automatic interval on the axis' size in pixels through MaximumLabels.
        /// </summary>
        protected virtual double ChooseInterval(DoubleRange range) => NiceStep(range.Delta / 5);

        // 1, 2 or 5 times a power of ten, at least the raw step.
        protected static double NiceStep(double raw)
        {
            if (!(raw > 0) || double.IsInfinity(raw))
                return 1;
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / power;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * power;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            Owner?.InvalidateVisual();
        }
    }

    /// <summary>Value axis; Minimum, Maximum and Interval fix what the data would choose.</summary>
    public class NumericalAxis : ChartAxis
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double?), typeof(NumericalAxis));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double?), typeof(NumericalAxis));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double?), typeof(NumericalAxis));

        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double? Interval
        {
            get { return (double?)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        /// <summary>The project sets None on every axis it makes; a range taken from the data is kept as it is.</summary>
        public NumericalPadding RangePadding { get; set; }

        protected override DoubleRange ChooseRange(DoubleRange data)
        {
            double start = Minimum ?? data.Start, end = Maximum ?? data.End;
            return end > start ? new DoubleRange(start, end) : new DoubleRange(start, start + 1);
        }

        protected override double ChooseInterval(DoubleRange range) => Interval > 0 ? Interval.Value : base.ChooseInterval(range);

        internal override string LabelText(double value) => value.ToString(LabelFormat ?? "0.##", CultureInfo.CurrentCulture);
    }

    /// <summary>Time axis; its values are OLE automation dates, its interval counted in ActualIntervalType units.</summary>
    public class DateTimeAxis : ChartAxis
    {
        internal DateTimeIntervalType ActualIntervalType { get; private set; } = DateTimeIntervalType.Seconds;

        private double UnitDays => ActualIntervalType == DateTimeIntervalType.Seconds ? 1.0 / 86400
            : ActualIntervalType == DateTimeIntervalType.Minutes ? 1.0 / 1440
            : ActualIntervalType == DateTimeIntervalType.Hours ? 1.0 / 24 : 1;

        internal override double LabelStep => VisibleInterval * UnitDays;

        protected override DoubleRange ChooseRange(DoubleRange data)
            => data.End > data.Start ? data : new DoubleRange(data.Start, data.Start + 1.0 / 1440);

        protected override double ChooseInterval(DoubleRange range)
        {
            double seconds = range.Delta * 86400;
            ActualIntervalType = seconds < 300 ? DateTimeIntervalType.Seconds
                : seconds < 5 * 3600 ? DateTimeIntervalType.Minutes
                : seconds < 5 * 86400 ? DateTimeIntervalType.Hours : DateTimeIntervalType.Days;
            return Math.Max(1, NiceStep(range.Delta / UnitDays / 5));
        }

        internal override string LabelText(double value)
        {
            string format = LabelFormat ?? (ActualIntervalType == DateTimeIntervalType.Days ? "dd.MM.yyyy"
                : ActualIntervalType == DateTimeIntervalType.Hours ? "dd.MM HH:mm" : "HH:mm:ss");
            return DateTime.FromOADate(value).ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
