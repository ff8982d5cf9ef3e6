/*
 * Tests device detection and configuration saving on a CommunicationHub, talking Modbus over local
 * TCP to DeviceServer instances that answer unit 1. A test opens ports through OpenDevicePort,
 * runs DetectDevice with a bounded wait, then checks what the hub stored in Devices: family, id
 * register values and register set. The last test saves to a temp XML file and loads it into a
 * second hub from NewHub. Dispose closes the ports of every hub made here, stops every server and
 * deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using ModbusDevice;
using Prism.Events;
using Xunit;

namespace Common.Tests
{
    /// <summary>Device detection on the Modbus device stand-in, and the saved configuration.</summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// One aggregator is shared by every hub a test makes, including the one loaded from file.
        /// </summary>
        private readonly EventAggregator ea = new EventAggregator();
        private readonly CommunicationHub hub;
        private readonly List<DeviceServer> servers = new List<DeviceServer>();
        /// <summary>
        /// Holds each hub from NewHub, so Dispose also closes the loaded hub's ports and not just
        /// the first hub's.
        /// </summary>
        private readonly List<CommunicationHub> hubs = new List<CommunicationHub>();
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own file name and
        /// parallel tests never share a saved configuration.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "dorvador-cfg-" + Guid.NewGuid().ToString("N") + ".xml");

        public DeviceTests()
        {
            hub = NewHub();
        }

        public void Dispose()
        {
            foreach (CommunicationHub h in hubs)
                foreach (IPortBase port in h.Ports.Values)
                    port.Close();
            foreach (DeviceServer d in servers)
                d.Stop();
            // File.Delete does not throw for a missing file, so tests that never save also end
            // cleanly here.
            File.Delete(file);
        }

        private CommunicationHub NewHub()
        {
            var h = new CommunicationHub(ea);
            hubs.Add(h);
            return h;
        }

        /// <summary>An open TCP port to a stand-in at unit 1 with these id registers (family code 2 is Orion).</summary>
        private void OpenDevicePort(string portName, ushort family, ushort power)
        {
            // The value at 3015 picks the register set: the first test shows that 40 gives a set
            // without register 1002 and 110 gives one with it.
            var d = new DeviceServer(1, new Dictionary<ushort, ushort>
            {
                { 3000, family }, { 3004, 11 }, { 3006, 12 }, { 3015, power }, { 3016, 400 }, { 3017, 13 }
            });
            servers.Add(d);
            // Port 0 lets the OS choose a free port; the hub connects to the number StartTcp
            // returns.
            hub.AddTCPPort(portName, new TCPPortParams("127.0.0.1", d.StartTcp(0)));
            Assert.True(hub.OpenPort(portName));
        }

        private DetectResult Detect(string port, string addr, string name)
        {
            // Detection runs as a task; the 15 s bound stops a hung detection from stalling the
            // run, and Result is read only after the wait succeeds.
            Task<DetectResult> t = hub.DetectDevice(port, addr, name);
            Assert.True(t.Wait(15000), "detection did not end");
            return t.Result;
        }

        [Fact]
        public void DetectionPicksFamilyAndRegisterSetFromIdRegisters()
        {
            OpenDevicePort("small", 2, 40);
            OpenDevicePort("large", 2, 110);
            // Address 1 is accepted on two different ports; the next test shows it is refused
            // twice on one port.
            Assert.Equal(DetectResult.OK, Detect("small", "1", "s"));
            Assert.Equal(DetectResult.OK, Detect("large", "1", "l"));

            DeviceData s = hub.Devices["s"], l = hub.Devices["l"];
            Assert.Equal(DeviceFamily.Orion, s.DevFamily);
            Assert.Equal(DeviceFamily.Orion, l.DevFamily);
            // IdRegsVals holds each id register value as the server answered it, in the order the
            // map in OpenDevicePort lists them.
            Assert.Equal(new[] { 2, 11, 12, 40, 400, 13 }, new[] { s.IdRegsVals.Reg3000, s.IdRegsVals.Reg3004, s.IdRegsVals.Reg3006,
                s.IdRegsVals.Reg3015, s.IdRegsVals.Reg3016, s.IdRegsVals.Reg3017 });
            // Orion_L alone has register 1002.
            Assert.False(s.RegistersInfo.ContainsKey(1002));
            Assert.Equal("DI1 function", l.RegistersInfo[1002].ParName);
            Assert.True(s.groupsInfo["0"].autorefresh);
            Assert.Equal(AccessType.ReadOnly, s.RegistersInfo[100].AccType);
            // The chart's register filter reads every description.
            Assert.All(s.RegistersInfo.Values, r => Assert.NotNull(r.ParDescription));
            // The non-standard domain of register 1200 has two parts, and the second carries a
            // dynamic map whose first entry is FUNC.
            Assert.Equal(new[] { "Level", "Function" }, s.RegistersInfo[1200].NonStdDomain.Select(p => p.name));
            Assert.Equal("FUNC", (string)s.RegistersInfo[1200].NonStdDomain[1].dynmapEntries[0]);
            Assert.Equal(new[] { "Inputs" }, hub.GroupingGroup);
        }

        [Fact]
        public void DetectionRefusesEmptyFieldClosedPortAndUsedAddress()
        {
            OpenDevicePort("tcp", 2, 40);
            // An empty address gives EmptyField, and a port name that was never added is reported
            // as PortClosed, the same as a closed port.
            Assert.Equal(DetectResult.EmptyField, Detect("tcp", "", "d"));
            Assert.Equal(DetectResult.PortClosed, Detect("nowhere", "1", "d"));
            Assert.Equal(DetectResult.OK, Detect("tcp", "1", "d"));
            // Device d already holds address 1 on this port, so a different name does not help.
            Assert.Equal(DetectResult.AddressInUse, Detect("tcp", "1", "other"));
            hub.ClosePort("tcp");
            // Once the port is closed, detection fails even for an address that is free.
            Assert.Equal(DetectResult.PortClosed, Detect("tcp", "2", "e"));
        }

        [Fact]
        public void DeviceWithoutAnswerIsNotAdded()
        {
            OpenDevicePort("tcp", 2, 40);
            // The stand-in serves unit 1 only.
            Assert.Equal(DetectResult.CommunicationError, Detect("tcp", "7", "silent"));
            // A failed detection leaves no entry under the name it was given.
            Assert.False(hub.Devices.ContainsKey("silent"));
        }

        [Fact]
        public void SavedConfigurationLoadsBackIntoNewHub()
        {
            OpenDevicePort("tcp", 2, 110);
            // This serial port is never opened, so the save covers both port kinds and both open
            // states.
            hub.AddSerialPort("com", new SerialPortParams("/dev/ttyS9", 9600));
            Assert.Equal(DetectResult.OK, Detect("tcp", "1", "drive"));
            hub.SaveConfiguration(file);

            CommunicationHub loaded = NewHub();
            loaded.LoadConfiguration(file);
            // Ports come back in the same order, with the same type and parameter text.
            Assert.Equal(hub.Ports.Values.Select(p => p.PType + " " + p.Parameters), loaded.Ports.Values.Select(p => p.PType + " " + p.Parameters));
            // Loading a configuration does not connect any port.
            Assert.All(loaded.Ports.Values, p => Assert.False(p.IsOpen));
            DeviceData d = loaded.Devices["drive"];
            Assert.Equal(("tcp", (byte)1, DeviceFamily.Orion, 110), (d.PortName, d.DevAddr, d.DevFamily, d.IdRegsVals.Reg3015));
            // The loaded device has the same register numbers that detection gave the first hub.
            Assert.Equal(hub.Devices["drive"].RegistersInfo.Keys, d.RegistersInfo.Keys);
        }
    }
}
