using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Common
{
    /// <summary>Why a device detection ended; each failure has its own message on the port screens.</summary>
    public enum DetectResult
    {
        OK,
        EmptyField,
        PortClosed,
        AddressInUse,
        CommunicationError
    }

    /// <summary>
    /// The communication hub: the ports, the devices on them, and the queue through which every
    /// Modbus order goes. Answers come back on ModbusEvent.
    /// </summary>
    public interface ICommunicationHub
    {
        /// <summary>Key = device name = MsgData.deviceId.</summary>
        Dictionary<string, DeviceData> Devices { get; }
        /// <summary>Key = port name = DeviceData.PortName.</summary>
        Dictionary<string, IPortBase> Ports { get; }
        /// <summary>Whether the user asked to reopen the last session's SCADA screen.</summary>
        bool BackupChosen { get; set; }
        /// <summary>Names of the groups whose registers are read per sub-group.</summary>
        List<string> GroupingGroup { get; }

        /// <summary>Queues the order on its device's port without blocking.</summary>
        TransmissionResult ExecSingleOperation(MsgData msg);
        void ShowNotification(NotifType type, string text);
        void ShowMessage(string title, string text);
        /// <summary>The attribute's text, else dflt.</summary>
        string getCheckNodeAttribute(XmlNode node, string attr, string dflt);
        List<DevRegEnumPair> getDomain(DeviceFamily family, string domainName);

        IPortBase AddSerialPort(string portName, SerialPortParams prms);
        IPortBase AddTCPPort(string portName, TCPPortParams prms);
        bool OpenPort(string portName);
        void ClosePort(string portName);
        Task<DetectResult> DetectDevice(string portName, string devAddr, string deviceName);
        void SaveConfiguration(string fileName);
        void LoadConfiguration(string fileName);
    }

    /// <summary>Counters of a port's finished orders.</summary>
    public class PortStatistics
    {
        public long Successful;
        public long Timeout;
        public long QueueFull;
        public long Error;
    }

    /// <summary>A serial or TCP port with its order queues and its one worker.</summary>
    public interface IPortBase
    {
        string PortName { get; }
        PortType PType { get; }
        /// <summary>Parameters as shown to the user, e.g. "COM3, 19200" or "127.0.0.1:502".</summary>
        string Parameters { get; }
        /// <summary>The port's settings in their saved form.</summary>
        PortPersistencyData PersistencyData { get; }
        bool IsOpen { get; }
        /// <summary>The capacity of each order queue.</summary>
        int OutputQSize { get; }
        QueuesPair Queues { get; }
        PortStatistics Statistics { get; }
        /// <summary>Orders per second the port can carry, from its speed.</summary>
        double PortCPS { get; }
        /// <summary>Reserved orders per second as a fraction of PortCPS.</summary>
        double AllocatedPortCPSPercent { get; }
        /// <summary>False, reserving nothing, when the reservation would pass PortCPS.</summary>
        bool ReserveCPS(double cps);
        void FreeCPS(double cps);
        bool Open();
        void Close();
    }
}
