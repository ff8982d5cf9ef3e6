using Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PortModule.ViewModels
{
    /// <summary>
    /// The communication window: a log of every order coming back from the hub, and a single
    /// register read or write on a chosen device.
    /// </summary>
    public class CommDebugViewModel : BindableBase
    {
        private ICommunicationHub ch;
        private Random rnd;
        private string selectedDevice;
        private double regAddr;
        private double regValue;

        /// <summary>Raised by the print command; the view exports the log and shows the column chooser.</summary>
        public event EventHandler ShowPrintEH;

        public ObservableCollection<MsgData> Log { get; private set; }
        public Dictionary<string, DeviceData> Devices { get { return ch.Devices; } }
        public DelegateCommand ReadCommand { get; private set; }
        public DelegateCommand WriteCommand { get; private set; }
        public DelegateCommand PrintCommand { get; private set; }

        public string SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                SetProperty(ref selectedDevice, value);
                ReadCommand.RaiseCanExecuteChanged();
                WriteCommand.RaiseCanExecuteChanged();
            }
        }

        public double RegAddr
        {
            get { return regAddr; }
            set { SetProperty(ref regAddr, value); }
        }

        /// <summary>The value to write; a finished read of this window puts the value read here.</summary>
        public double RegValue
        {
            get { return regValue; }
            set { SetProperty(ref regValue, value); }
        }

        public CommDebugViewModel(ICommunicationHub ch, IEventAggregator ea)
        {
            this.ch = ch;
            rnd = new Random();
            Log = new ObservableCollection<MsgData>();
            ReadCommand = new DelegateCommand(() => Send(CommOperType.READ), () => SelectedDevice != null);
            WriteCommand = new DelegateCommand(() => Send(CommOperType.WRITE), () => SelectedDevice != null);
            PrintCommand = new DelegateCommand(() => ShowPrintEH?.Invoke(this, EventArgs.Empty));
            // Every order of every caller is logged, on the UI thread the grid lives on.
            ea.GetEvent<ModbusEvent>().Subscribe(Received, ThreadOption.UIThread);
        }

        private void Send(CommOperType oper)
        {
            MsgData mes = new MsgData(SelectedDevice, "CommDebug", oper, rnd.Next(), (ushort)RegAddr, 1, 0, true, (ushort)RegValue);
            TransmissionResult res = ch.ExecSingleOperation(mes);
            if (res != TransmissionResult.SUCCESS)
                ch.ShowNotification(NotifType.ERROR, "Register " + mes.RegAddr + " of " + SelectedDevice + " not sent: " + res);
        }

        private void Received(MsgData mev)
        {
            Log.Add(mev);
            if (mev.CallerId == "CommDebug" && mev.Operation == CommOperType.READ && mev.Result == CommOperResult.Done)
                RegValue = mev.val[0];
        }
    }
}
