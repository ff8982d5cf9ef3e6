/*
 * Sets up a Syncfusion chart and grid around a ChartsViewModel taken from the container, and gives
 * that model the chart and a filter callback. When the first axis's bounds change, two non-public
 * axis properties are read and their text is stored in ChartXDivVal. A WINDOW_CLOSE app event for
 * "chartsWin" and the OnClose handler both stop sampling and clear ChData.ChartData. Only the
 * event path also unsubscribes itself.
 */
using Unity;
using PortModule.ViewModels;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PortModule.Views
{
    /// <summary>
    /// Interaction logic for ChartsView.xaml
    /// </summary>
    public partial class ChartsView : UserControl
    {
        private IEventAggregator _ea;

        /// <summary>
        /// The order matters: DataContext must be set before it is cast to owner. Only Axes[0] is
        /// watched for bound changes.
        /// </summary>
        public ChartsView(IUnityContainer container, IEventAggregator agg)
        {
            InitializeComponent();
            this.DataContext = container.Resolve<ChartsViewModel>();
            this.chart.Axes[0].AxisBoundsChanged += this.OnAxisBoundsChanged;
            ChartsViewModel owner = this.DataContext as ChartsViewModel;
            // Lets the model call back into the view to re-apply the grid filter through
            // OnFilterChanged.
            owner.filterChanged = new FilterChanged(this.OnFilterChanged);
            this.sfGrid.MouseDoubleClick += new MouseButtonEventHandler(this.dataGrid_MouseDoubleClick);
            owner.ThisChart = this.chart;
            this._ea = agg;
            // The filter passes only close events for "chartsWin", and they run on the UI thread.
            // With keepSubscriberReferenceAlive false, Prism holds the handler weakly.
            this._ea.GetEvent<Common.AppEvent>().Subscribe(WindowClosed, ThreadOption.UIThread, false, makeAppData => makeAppData.appOperType == "WINDOW_CLOSE" && makeAppData.arguments == "chartsWin");
        }

        private void OnAxisBoundsChanged(object sender, Syncfusion.UI.Xaml.Charts.ChartAxisBoundsEventArgs e)
        {
            ChartsViewModel ownerViewModel = this.DataContext as ChartsViewModel;
            System.Reflection.PropertyInfo property = this.chart.Axes[0].GetType().GetProperty("VisibleInterval", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            System.Reflection.PropertyInfo actualValue = this.chart.Axes[0].GetType().GetProperty("ActualIntervalType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            string strIntervalAdj = property.GetValue(this.chart.Axes[0]).ToString();
            string strIntervalType = actualValue == null ? "" : actualValue.GetValue(this.chart.Axes[0]).ToString();
            // If the interval reads 5 and the type property is absent, ChartXDivVal becomes "5*".
            ownerViewModel.ChartXDivVal = strIntervalAdj + "*" + strIntervalType;
        }

        private void WindowClosed(Common.AppData ad)
        {
            ChartsViewModel chart = this.DataContext as ChartsViewModel;
            if (chart.IsSamplingActive)
                chart.IsSamplingActive = false;
            if (chart.ChData != null)
                chart.ChData.ChartData.Clear();
            // Removing the subscription means the handler runs at most once for this view.
            this._ea.GetEvent<Common.AppEvent>().Unsubscribe(WindowClosed);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            ChartsViewModel ownerViewModel = this.DataContext as ChartsViewModel;
            if (ownerViewModel.IsSamplingActive)
                ownerViewModel.IsSamplingActive = false;
            if (ownerViewModel.ChData == null)
                return;
            ownerViewModel.ChData.ChartData.Clear();
        }

        /// <summary>
        /// Sends the box's current text to the model's TextChanged command on every edit.
        /// </summary>
        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            ((ChartsViewModel)this.DataContext).TextChanged.Execute(this.FilterBox.Text);
        }

        private void OnDevicesDropDown(object sender, EventArgs e)
        {
            // The hub's device list is not observable, so it is read again each time it opens.
            this.CBDevicesList.Items.Refresh();
        }

        private void OnFilterChanged()
        {
            ChartsViewModel vm = this.DataContext as ChartsViewModel;
            // Before the grid is bound, View is null, so the filter is skipped.
            if (this.sfGrid.View != null)
            {
                // The predicate is set again on each change, and RefreshFilter re-evaluates the
                // records against it.
                this.sfGrid.View.Filter = new Predicate<object>(vm.FilerRecords);
                this.sfGrid.View.RefreshFilter(false);
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ChartsViewModel chart = this.DataContext as ChartsViewModel;
            // No row information is passed, so the model acts on its own state.
            chart.AddWatchedRegGUI();
        }
    }
}
