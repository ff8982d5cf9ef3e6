/*
 * The constructor creates empty device and port dictionaries and loads the register maps.
 * ExecSingleOperation then routes an order by its deviceId to that device's port and places it in
 * one of the port's two bounded queues without waiting. Adding a port stores it under its name;
 * opening and closing are passed to the port, whose worker drains the queues.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Prism.Events;

namespace Common
{
    /// <summary>
    /// The one communication hub (a singleton registered by CommonModule): ports, devices, and the
    /// queue-and-worker path every Modbus order takes.
    /// </summary>
    public partial class CommunicationHub : ICommunicationHub
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CommunicationHub));
        private readonly IEventAggregator ea;

        public CommunicationHub(IEventAggregator ea)
        {
            this.ea = ea;
            Devices = new Dictionary<string, DeviceData>();
            Ports = new Dictionary<string, IPortBase>();
            // Runs last, after both dictionaries exist, and fills maps and GroupingGroup from the
            // RegisterMaps folder.
            LoadRegisterMaps();
        }

        public Dictionary<string, DeviceData> Devices { get; }
        public Dictionary<string, IPortBase> Ports { get; }

        /// <summary>Queues the order on its device's port: high priority (1) on pair[0], the rest on pair[1].</summary>
        public TransmissionResult ExecSingleOperation(MsgData msg)
        {
            if (!Devices.TryGetValue(msg.deviceId, out DeviceData dev))
                return TransmissionResult.UnknownDevice;
            // The indexer throws KeyNotFoundException when the device's PortName has no entry in
            // Ports.
            IPortBase port = Ports[dev.PortName];
            if (!port.IsOpen)
                return TransmissionResult.PortClosed;
            msg.OrderTime = DateTime.Now;
            // An order with priority 1 goes to pair[0], which the port's worker polls first; any
            // other value, e.g. 0 or 2, goes to pair[1]. TryAdd fails at once when the chosen
            // queue already holds OutputQSize orders.
            if (!port.Queues.pair[msg.Priority == 1 ? 0 : 1].TryAdd(msg))
            {
                Interlocked.Increment(ref port.Statistics.QueueFull);
                log.Warn($"Queue of port {port.PortName} full, order {msg.operId} of {msg.callerId} refused");
                return TransmissionResult.QueueFull;
            }
            return TransmissionResult.SUCCESS;
        }

        public IPortBase AddSerialPort(string portName, SerialPortParams prms)
        {
            var port = new SerialModbusPort(portName, prms, this, ea);
            // Add throws ArgumentException when a port of that name already exists.
            Ports.Add(portName, port);
            return port;
        }

        public IPortBase AddTCPPort(string portName, TCPPortParams prms)
        {
            var port = new TCPModbusPort(portName, prms, this, ea);
            Ports.Add(portName, port);
            return port;
        }

        public bool OpenPort(string portName)
        {
            return Ports[portName].Open();
        }

        public void ClosePort(string portName)
        {
            Ports[portName].Close();
        }
    }
}
