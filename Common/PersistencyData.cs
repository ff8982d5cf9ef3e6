/*
 * Holds plain configuration and queue containers used alongside MsgData: a TCP address and port, a
 * pair of bounded blocking queues of MsgData, and stored port and device settings. The
 * parameterless constructors leave strings null and numbers zero until the properties are set. The
 * full constructors reject null names.
 */
using System;

namespace Common
{
    public class TCPPortParams
    {
        public string ipAddress;
        public int port;

        public TCPPortParams(string ipAddress, int port)
        {
            this.ipAddress = ipAddress ?? throw new ArgumentNullException(nameof(ipAddress));
            // The port is stored without a range check.
            this.port = port;
        }
    }

    public class QueuesPair
    {
        /// <summary>
        /// Both collections are bounded to qLength, so Add blocks once a queue holds that many
        /// items; a qLength of zero or less makes BlockingCollection throw.
        /// </summary>
        public System.Collections.Concurrent.BlockingCollection<MsgData>[] pair;
        public QueuesPair(int qLength)
        {
            this.pair = new System.Collections.Concurrent.BlockingCollection<MsgData>[2];
            this.pair[0] = new System.Collections.Concurrent.BlockingCollection<MsgData>(qLength);
            this.pair[1] = new System.Collections.Concurrent.BlockingCollection<MsgData>(qLength);
        }
    }


    public class PortPersistencyData
    {
        /// <summary>
        /// This leaves every property at its default, null for the strings and 0 for SerSpeed,
        /// until the caller assigns them.
        /// </summary>
        public PortPersistencyData()
        {

        }

        public PortPersistencyData(string portName, PortType pType, string serSysPortName, int serSpeed)
        {
            PortName = portName ?? throw new ArgumentNullException(nameof(portName));
            PType = pType;
            SerSysPortName = serSysPortName ?? throw new ArgumentNullException(nameof(serSysPortName));
            SerSpeed = serSpeed;
        }

        public string PortName { get; set; }
        public PortType PType { get; set; }
        public string SerSysPortName { get; set; }
        public int SerSpeed { get; set; }
    }

    public class DevicePersistencyData
    {
        public DevicePersistencyData()
        {

        }
        public DevicePersistencyData(string portName, string deviceName, int devAddr, DeviceIdRegs idRegs)
        {
            PortName = portName ?? throw new ArgumentNullException(nameof(portName));
            DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
            DevAddr = devAddr;
            // A null idRegs is rejected just like the names, while DevAddr is stored unchecked.
            this.IdRegs = idRegs ?? throw new ArgumentNullException(nameof(idRegs));
        }

        public string PortName { get; set; }
        public string DeviceName { get; set; }
        public int DevAddr { get; set; }
        public DeviceIdRegs IdRegs { get; set; }
    }
}
