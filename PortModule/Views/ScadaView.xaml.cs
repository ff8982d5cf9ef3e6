/*
 * Uses the charts ribbon's shared model as its data context and hands it the main grid. It stops
 * sampling when OnClose runs or when a WINDOW_CLOSE app event for "scadaWin" arrives. The event
 * path also ends its own subscription.
 */
using Unity;
using PortModule.ViewModels;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PortModule.Views
{
    /// <summary>
    /// Interaction logic for ScadaView.xaml
    /// </summary>
    public partial class ScadaView : UserControl
    {
        private IEventAggregator _ea;

        public ScadaView(IUnityContainer container, IEventAggregator agg)
        {
            InitializeComponent();
            // The view shows the charts ribbon's shared model, the one that loads the backup and
            // writes it.
            this.DataContext = ChartsRibbonViewModel.window;
            ScadaViewModel owner = this.DataContext as ScadaViewModel;
            owner.ThisGrid = this.mainGrid;
            this._ea = agg;
            // The filter passes only close events for "scadaWin". The handler runs on the UI
            // thread and is held weakly.
            this._ea.GetEvent<Common.AppEvent>().Subscribe(WindowClosed, ThreadOption.UIThread, false, makeAppData => makeAppData.appOperType == "WINDOW_CLOSE" && makeAppData.arguments == "scadaWin");
        }

        private void WindowClosed(Common.AppData ad)
        {
            ScadaViewModel scada = this.DataContext as ScadaViewModel;
            if (scada.IsSamplingActive)
                scada.IsSamplingActive = false;
            // Unsubscribing keeps the handler from running again for this view.
            this._ea.GetEvent<Common.AppEvent>().Unsubscribe(WindowClosed);
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            ScadaViewModel vm = this.DataContext as ScadaViewModel;
            if (vm.IsSamplingActive)
                vm.IsSamplingActive = false;
        }
    }
}
