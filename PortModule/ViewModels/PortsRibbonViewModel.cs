/*
 * Puts the commands of the ports ribbon on top of the communication hub. Each command either opens
 * a modal dialog and passes the confirmed values to the hub, or asks the region manager to show a
 * screen in "MainRegion". PortNames is a copy of the hub's port names, not a live view. It is
 * refilled by RefreshPorts when the ribbon is built, after a port is added and after a
 * configuration is loaded. SelectedPort decides whether open and close can run, and adding a port
 * selects the new one. Failures are shown through the MahApps message dialog instead of being
 * thrown.
 */
using Common;
using MahApps.Metro.Controls.Dialogs;
using PortModule.Properties;
using PortModule.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace PortModule.ViewModels
{
    /// <summary>
    /// The ports ribbon: adds, opens and closes ports, detects devices, shows the ports and
    /// communication screens, and saves or loads the ports and devices.
    /// </summary>
    public class PortsRibbonViewModel : BindableBase
    {
        private IDialogCoordinator dc;
        private ICommunicationHub ch;
        private IRegionManager regionManager;
        private string selectedPort;

        public DelegateCommand AddPortCommand { get; private set; }
        public DelegateCommand OpenPortCommand { get; private set; }
        public DelegateCommand ClosePortCommand { get; private set; }
        public DelegateCommand DetectDeviceCommand { get; private set; }
        public DelegateCommand ShowPortsViewCommand { get; private set; }
        public DelegateCommand ShowCommViewCommand { get; private set; }
        public DelegateCommand SaveConfigCommand { get; private set; }
        public DelegateCommand LoadConfigCommand { get; private set; }

        /// <summary>Names of the hub's ports, for the port chooser of open/close.</summary>
        public ObservableCollection<string> PortNames { get; private set; }

        public string SelectedPort
        {
            get { return selectedPort; }
            set
            {
                // Raising both commands here lets the ribbon re-check them at once. Without it,
                // open and close could stay disabled after AddPort selects the new port.
                SetProperty(ref selectedPort, value);
                OpenPortCommand.RaiseCanExecuteChanged();
                ClosePortCommand.RaiseCanExecuteChanged();
            }
        }

        public PortsRibbonViewModel(IDialogCoordinator dc, ICommunicationHub ch, IRegionManager regionManager)
        {
            this.dc = dc;
            this.ch = ch;
            this.regionManager = regionManager;
            PortNames = new ObservableCollection<string>();
            AddPortCommand = new DelegateCommand(AddPort);
            // Only null disables open and close. An empty string still passes the check.
            OpenPortCommand = new DelegateCommand(OpenPort, () => SelectedPort != null);
            ClosePortCommand = new DelegateCommand(ClosePort, () => SelectedPort != null);
            DetectDeviceCommand = new DelegateCommand(DetectDevice);
            //MainRegion is the name of region in shell
            ShowPortsViewCommand = new DelegateCommand(() => regionManager.RequestNavigate("MainRegion", "PortsView"));
            ShowCommViewCommand = new DelegateCommand(() => regionManager.RequestNavigate("MainRegion", "CommDebugView"));
            SaveConfigCommand = new DelegateCommand(SaveConfig);
            LoadConfigCommand = new DelegateCommand(LoadConfig);
            RefreshPorts();
        }

        private void RefreshPorts()
        {
            // The same collection is cleared and refilled rather than replaced, so the chooser's
            // binding stays attached to it.
            PortNames.Clear();
            foreach (string name in ch.Ports.Keys)
            {
                PortNames.Add(name);
            }
        }

        private void ShowMessage(string title, string text)
        {
            // The dialog opens on whatever object the application resource "DlgCtx" holds. The
            // returned task is not awaited, so the caller carries on straight away.
            dc.ShowMessageAsync(Application.Current.Resources["DlgCtx"], title, text);
        }

        /// <summary>Shows a dialog bound to the notification; its OK button confirms it.</summary>
        private static void ShowDialog(Window dialog, object notification)
        {
            dialog.DataContext = notification;
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        private void AddPort()
        {
            // The dialog opens on the "Serial" page, with 502 already filled in as the TCP port.
            ICustomNotification n = new CustomNotification() { Title = Resources.c_port, SelectedPage = "Serial", TCPPort = 502 };
            ShowDialog(new AddPortWindow(), n);
            // When the dialog is cancelled, the hub is not touched.
            if (!n.Confirmed)
                return;
            try
            {
                // SelectedPage is the header of the dialog's page: "Serial" or "TCP".
                if (n.SelectedPage == "TCP")
                    ch.AddTCPPort(n.UserPortName, new TCPPortParams(n.IPAddress, n.TCPPort));
                else
                    ch.AddSerialPort(n.UserPortName, new SerialPortParams(n.SelectedPortItem, int.Parse(n.SelectedSpeedItem)));
                // The list is refreshed before the selection is set, so the chooser already holds
                // the new name when it gets selected.
                RefreshPorts();
                SelectedPort = n.UserPortName;
            }
            catch (Exception ex)
            {
                ShowMessage(Resources.c_port, ex.Message);
            }
        }

        private void OpenPort()
        {
            // Failure is read from the returned bool, and no exception is caught here.
            if (!ch.OpenPort(SelectedPort))
                ShowMessage(Resources.c_port, "Can't open port " + SelectedPort);
        }

        private void ClosePort()
        {
            // The result of the hub's close call is not checked.
            ch.ClosePort(SelectedPort);
        }

        private async void DetectDevice()
        {
            // The chooser is filled straight from the hub's port names, with the ribbon's current
            // selection chosen in advance.
            DetectDeviceNotification n = new DetectDeviceNotification() { Title = Resources.DetectDeviceView_DetectNewDevice, SelectedItem = SelectedPort };
            foreach (string name in ch.Ports.Keys)
            {
                n.Ports.Add(name);
            }
            ShowDialog(new DetectDeviceWindow(), n);
            if (!n.Confirmed)
                return;
            // Awaiting the detection keeps the UI thread free while the hub talks to the device.
            // The switch then turns its result into a navigation or a message.
            DetectResult res = await ch.DetectDevice(n.SelectedItem, n.DeviceAddress, n.DeviceName);
            switch (res)
            {
                case DetectResult.OK:
                    // The new device shows on the ports and devices screen.
                    regionManager.RequestNavigate("MainRegion", "PortsView");
                    break;
                case DetectResult.EmptyField:
                    ShowMessage(Resources.DetectDeviceViewModel_DetectDevice_DetectDevice, Resources.DetectDeviceViewModel_DetectDevice_FillInAllFields);
                    break;
                case DetectResult.PortClosed:
                    ShowMessage(Resources.DetectDeviceViewModel_DetectDevice_DetectDevice, Resources.DetectDeviceViewModel_DetectDevice_FirstOpenThePort);
                    break;
                case DetectResult.AddressInUse:
                    ShowMessage(Resources.DetectDeviceViewModel_DetectDevice_DetectDevice, Resources.DetectDeviceViewModel_DetectDevice_DeviceAlreadyExists);
                    break;
                // Any result not listed above, not only a real communication error, shows the
                // communication error text.
                default:
                    ShowMessage(Resources.DetectDeviceViewModel_DetectDevice_DetectDevice, Resources.DetectDeviceViewModel_DetectDevice_CommunicationError);
                    break;
            }
        }

        private void SaveConfig()
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Title = Resources.PortsRibbonView_SaveP;
            sfd.Filter = "Ports and devices(*.xml)|*.xml";
            // When the dialog is cancelled, nothing is written.
            if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            try
            {
                ch.SaveConfiguration(sfd.FileName);
            }
            catch (Exception ex)
            {
                ShowMessage(Resources.PortsRibbonView_SaveD, ex.Message);
            }
        }

        private void LoadConfig()
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = Resources.PortsRibbonView_LoadP;
            ofd.Filter = "Ports and devices(*.xml)|*.xml";
            // The dialog will not accept the name of a file that does not exist.
            ofd.CheckFileExists = true;
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            try
            {
                ch.LoadConfiguration(ofd.FileName);
            }
            catch (Exception ex)
            {
                ShowMessage(Resources.PortsRibbonView_Load, ex.Message);
            }
            // This runs even after a failed load, so the chooser shows whatever the hub holds
            // afterwards.
            RefreshPorts();
        }
    }
}
