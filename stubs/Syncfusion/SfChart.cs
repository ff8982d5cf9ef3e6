// Stands in for Syncfusion's SfChart and its line series: a control that draws its series on its axes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>A series: the points read from ItemsSource through XBindingPath and YBindingPath.</summary>
    public abstract class ChartSeries : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ChartSeries),
            new PropertyMetadata(null, (d, e) => ((ChartSeries)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ChartSeries));
        public static readonly DependencyProperty InteriorProperty = DependencyProperty.Register("Interior", typeof(Brush), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Brush Interior
        {
            get { return (Brush)GetValue(InteriorProperty); }
            set { SetValue(InteriorProperty, value); }
        }

        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        /// <summary>
        /// EnableAnimation is stored but never read in this stub, so series appear at once, unlike
        /// Syncfusion's chart, which animates a series as it is drawn when this is true.
        /// </summary>
        public bool EnableAnimation { get; set; }
        /// <summary>
        /// ListenPropertyChange is never read in this stub: only collection changes of ItemsSource
        /// and changes to the series' own dependency properties redraw the chart. Syncfusion's
        /// chart with this set also redraws when a property of an item changes.
        /// </summary>
        public bool ListenPropertyChange { get; set; }
        public bool IsSortData { get; set; }

        internal SfChart Owner { get; set; }

        /// <summary>X and Y of each item; dates become OLE automation dates, what is no number becomes NaN.</summary>
        internal List<Point> Points()
        {
            var points = new List<Point>();
            if (ItemsSource == null)
                return points;
            foreach (object item in ItemsSource)
                points.Add(new Point(Number(item, XBindingPath), Number(item, YBindingPath)));
            if (IsSortData)
                points.Sort((a, b) => a.X.CompareTo(b.X));
            return points;
        }

        private static double Number(object item, string path)
        {
            object value = item == null || path == null ? null : item.GetType().GetProperty(path)?.GetValue(item);
            if (value is DateTime time)
                return time.ToOADate();
            return value is IConvertible convertible && !(value is string) ? convertible.ToDouble(CultureInfo.InvariantCulture) : double.NaN;
        }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldList)
                oldList.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newList)
                newList.CollectionChanged += OnItemsChanged;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Owner?.SeriesChanged();

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            Owner?.SeriesChanged();
        }
    }

    /// <summary>A series drawn against the chart's primary axis and its own YAxis (else the chart's secondary axis).</summary>
    public abstract class CartesianSeries : ChartSeries
    {
        public ChartAxis YAxis { get; set; }
    }

    public class LineSeries : CartesianSeries
    {
    }

    /// <summary>
    /// This stub draws LineSeries and FastLineSeries the same way, as plain 1.5-pixel polylines.
    /// Syncfusion's FastLineSeries uses its own faster rendering for large data.
    /// </summary>
    public class FastLineSeries : CartesianSeries
    {
    }

    public class SfChart : Control
    {
        public static readonly DependencyProperty PrimaryAxisProperty = DependencyProperty.Register("PrimaryAxis", typeof(ChartAxis), typeof(SfChart),
            new PropertyMetadata(null, (d, e) => ((SfChart)d).Adopt(e.NewValue as FrameworkElement)));
        public static readonly DependencyProperty SecondaryAxisProperty = DependencyProperty.Register("SecondaryAxis", typeof(ChartAxis), typeof(SfChart),
            new PropertyMetadata(null, (d, e) => ((SfChart)d).Adopt(e.NewValue as FrameworkElement)));

        private static readonly Pen GridPen = new Pen(Brushes.Gainsboro, 1);
        private const double AxisWidth = 55;

        private int suspended;

        public SfChart()
        {
            PrimaryAxis = new NumericalAxis();
            SecondaryAxis = new NumericalAxis();
            Series = new ObservableCollection<ChartSeries>();
            Series.CollectionChanged += (s, e) =>
            {
                foreach (ChartSeries series in e.NewItems?.Cast<ChartSeries>() ?? Enumerable.Empty<ChartSeries>())
                {
                    series.Owner = this;
                    Adopt(series);
                }
                foreach (ChartSeries series in e.OldItems?.Cast<ChartSeries>() ?? Enumerable.Empty<ChartSeries>())
                    series.Owner = null;
                SeriesChanged();
            };
        }

        public ChartAxis PrimaryAxis
        {
            get { return (ChartAxis)GetValue(PrimaryAxisProperty); }
            set { SetValue(PrimaryAxisProperty, value); }
        }

        public ChartAxis SecondaryAxis
        {
            get { return (ChartAxis)GetValue(SecondaryAxisProperty); }
            set { SetValue(SecondaryAxisProperty, value); }
        }

        public ObservableCollection<ChartSeries> Series { get; }

        /// <summary>The primary axis first, then the secondary axis and the series' own axes.</summary>
        public IList<ChartAxis> Axes => new[] { PrimaryAxis, SecondaryAxis }
            .Concat(Series.OfType<CartesianSeries>().Select(s => s.YAxis)).Where(a => a != null).Distinct().ToList();

        /// <summary>Point changes are drawn once ResumeSeriesNotification is called.</summary>
        public void SuspendSeriesNotification() => suspended++;

        public void ResumeSeriesNotification()
        {
            suspended = Math.Max(0, suspended - 1);
            SeriesChanged();
        }

        public void Save(Stream stream, BitmapEncoder encoder)
        {
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }

        internal void SeriesChanged()
        {
            if (suspended == 0)
                InvalidateVisual();
        }

        // Series and axes are not in the visual tree; they take the chart's DataContext for their bindings.
        private void Adopt(FrameworkElement part)
        {
            if (part != null && part.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
                part.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            ChartAxis xAxis = PrimaryAxis, fallbackY = SecondaryAxis;
            if (xAxis == null || fallbackY == null)
                return;
            List<ChartSeries> shown = Series.Where(s => s.Visibility == Visibility.Visible).ToList();
            var points = shown.ToDictionary(s => s, s => s.Points());
            Func<ChartSeries, ChartAxis> yAxisOf = s => (s as CartesianSeries)?.YAxis ?? fallbackY;
            foreach (ChartAxis axis in Axes)
                axis.Owner = this;

            xAxis.SetDataRange(RangeOf(points.Values.SelectMany(p => p).Select(p => p.X)));
            List<ChartAxis> yAxes = shown.Select(yAxisOf).DefaultIfEmpty(fallbackY).Distinct().ToList();
            foreach (ChartAxis axis in yAxes)
                axis.SetDataRange(RangeOf(shown.Where(s => yAxisOf(s) == axis).SelectMany(s => points[s]).Select(p => p.Y)));
            List<ChartAxis> drawnY = yAxes.Where(a => a.Visibility == Visibility.Visible).ToList();

            double left = AxisWidth * Math.Max(1, drawnY.Count);
            var plot = new Rect(left, 10, Math.Max(0, ActualWidth - left - 15), Math.Max(0, ActualHeight - 40));
            if (plot.Width < 10 || plot.Height < 10)
                return;
            Func<ChartAxis, double, double> toX = (a, v) => plot.Left + (v - a.VisibleRange.Start) / a.VisibleRange.Delta * plot.Width;
            Func<ChartAxis, double, double> toY = (a, v) => plot.Bottom - (v - a.VisibleRange.Start) / a.VisibleRange.Delta * plot.Height;

            var xPen = new Pen(xAxis.Foreground, 1);
            dc.DrawLine(xPen, plot.BottomLeft, plot.BottomRight);
            foreach (double v in Labels(xAxis))
            {
                double x = toX(xAxis, v);
                if (xAxis.ShowGridLines)
                    dc.DrawLine(GridPen, new Point(x, plot.Top), new Point(x, plot.Bottom));
                FormattedText text = Text(xAxis.LabelText(v), xAxis);
                dc.DrawText(text, new Point(x - text.Width / 2, plot.Bottom + 4));
            }
            for (int i = 0; i < drawnY.Count; i++)
            {
                ChartAxis axis = drawnY[i];
                double x = plot.Left - i * AxisWidth;
                dc.DrawLine(new Pen(axis.Foreground, 1), new Point(x, plot.Top), new Point(x, plot.Bottom));
                foreach (double v in Labels(axis))
                {
                    double y = toY(axis, v);
                    if (i == 0 && axis.ShowGridLines)
                        dc.DrawLine(GridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                    FormattedText text = Text(axis.LabelText(v), axis);
                    dc.DrawText(text, new Point(x - text.Width - 3, y - text.Height / 2));
                }
                if (axis.Header != null)
                {
                    FormattedText header = Text(axis.Header.ToString(), axis);
                    header.MaxTextWidth = AxisWidth - 2;
                    header.MaxLineCount = 1;
                    dc.DrawText(header, new Point(x - AxisWidth + 2, plot.Top - header.Height));
                }
            }

            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < shown.Count; i++)
            {
                ChartAxis yAxis = yAxisOf(shown[i]);
                var geometry = new StreamGeometry();
                using (StreamGeometryContext line = geometry.Open())
                {
                    bool open = false;
                    foreach (Point p in points[shown[i]])
                    {
                        // A NaN value breaks the line.
                        if (double.IsNaN(p.X) || double.IsNaN(p.Y)) { open = false; continue; }
                        var at = new Point(toX(xAxis, p.X), toY(yAxis, p.Y));
                        if (open) line.LineTo(at, true, false);
                        else line.BeginFigure(at, false, false);
                        open = true;
                    }
                }
                dc.DrawGeometry(null, new Pen(shown[i].Interior, 1.5), geometry);
            }
            dc.Pop();
        }

        private static DoubleRange RangeOf(IEnumerable<double> values)
        {
            List<double> finite = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            return finite.Count == 0 ? new DoubleRange(0, 1) : new DoubleRange(finite.Min(), finite.Max());
        }

        private static IEnumerable<double> Labels(ChartAxis axis)
        {
            double step = axis.LabelStep;
            if (!(step > 0) || axis.VisibleRange.Delta / step > 100)
                yield break;
            for (double v = Math.Ceiling(axis.VisibleRange.Start / step) * step; v <= axis.VisibleRange.End + step * 1e-9; v += step)
                yield return v;
        }

        private FormattedText Text(string text, ChartAxis axis)
        {
            var style = axis.LabelStyle;
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), style?.FontSize ?? axis.FontSize,
                style?.Foreground ?? axis.Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
