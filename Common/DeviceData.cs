using System.Collections.Generic;
using Prism.Events;

namespace Common
{
    /// <summary>
    /// A device on a port: its Modbus address, its id registers, its family and the register set
    /// they select.
    /// </summary>
    public class DeviceData
    {
        private readonly ICommunicationHub ch;
        private readonly IEventAggregator ea;

        public DeviceData(ICommunicationHub ch, IEventAggregator ea)
        {
            this.ch = ch;
            this.ea = ea;
            RegistersInfo = new Dictionary<int, DeviceRegister>();
            groupsInfo = new Dictionary<string, RegisterGroupData>();
        }

        public string DeviceName { get; set; }
        public string PortName { get; set; }
        /// <summary>The device's Modbus address on its port.</summary>
        public byte DevAddr { get; set; }
        public DeviceFamily DevFamily { get; set; }
        public DeviceIdRegs IdRegsVals { get; set; }
        /// <summary>Key = register id.</summary>
        public Dictionary<int, DeviceRegister> RegistersInfo { get; set; }
        /// <summary>Key = group key such as "0".</summary>
        public Dictionary<string, RegisterGroupData> groupsInfo;
    }
}
