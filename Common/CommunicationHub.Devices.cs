using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>Devices, register maps, saved configuration and notifications of the hub.</summary>
    public partial class CommunicationHub
    {
        /// <summary>The id registers read to detect a device, in DeviceIdRegs' order.</summary>
        private static readonly ushort[] idRegisters = { 3000, 3004, 3006, 3015, 3016, 3017 };
        /// <summary>How long detection waits for all the id register answers (each port answers or times out in 1 s).</summary>
        private static readonly TimeSpan DetectTimeout = TimeSpan.FromSeconds(10);

        private List<FamilyMap> maps = new List<FamilyMap>();

        public bool BackupChosen { get; set; }
        public List<string> GroupingGroup { get; private set; } = new List<string>();

        /// <summary>Loads every map in the RegisterMaps folder next to this assembly.</summary>
        private void LoadRegisterMaps()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(CommunicationHub).Assembly.Location), "RegisterMaps");
            if (Directory.Exists(dir))
                maps = Directory.GetFiles(dir, "*.xml").OrderBy(f => f).Select(FamilyMap.Load).ToList();
            else
                log.Error("No register maps in " + dir);
            GroupingGroup = maps.SelectMany(m => m.Groups.Values).Where(g => g.grouping).Select(g => g.name).Distinct().ToList();
        }

        public List<DevRegEnumPair> getDomain(DeviceFamily family, string domainName)
        {
            FamilyMap fm = maps.FirstOrDefault(m => m.Family == family);
            if (fm != null && fm.Domains.TryGetValue(domainName, out var dom))
                return dom;
            return new List<DevRegEnumPair>();
        }

        public string getCheckNodeAttribute(XmlNode node, string attr, string dflt)
        {
            XmlAttribute a = node.Attributes?[attr];
            return a != null ? a.Value : dflt;
        }

        public void ShowNotification(NotifType type, string text)
        {
            // NotifType has aliases, so its ToString is not used for the title.
            string title = type == NotifType.ERROR ? "Error" : type == NotifType.WARNING ? "Warning" : "Info";
            if (type == NotifType.ERROR)
                log.Error(text);
            else if (type == NotifType.WARNING)
                log.Warn(text);
            else
                log.Info(text);
            ea.GetEvent<AppEvent>().Publish(new AppData("SHOW_MESSAGE", title + "\n" + text));
        }

        public void ShowMessage(string title, string text)
        {
            log.Info(title + ": " + text);
            ea.GetEvent<AppEvent>().Publish(new AppData("SHOW_MESSAGE", title + "\n" + text));
        }

        /// <summary>
        /// Reads the id registers of the device at devAddr on the port through the order queue and,
        /// when all answer, adds it under deviceName with the family and register set they select.
        /// </summary>
        public async Task<DetectResult> DetectDevice(string portName, string devAddr, string deviceName)
        {
            if (string.IsNullOrWhiteSpace(portName) || string.IsNullOrWhiteSpace(devAddr) ||
                string.IsNullOrWhiteSpace(deviceName) || !byte.TryParse(devAddr, out byte addr))
                return DetectResult.EmptyField;
            if (!Ports.TryGetValue(portName, out IPortBase port) || !port.IsOpen)
                return DetectResult.PortClosed;
            // The name is the device's key, so a taken name counts as an existing device too.
            if (Devices.ContainsKey(deviceName) || Devices.Values.Any(d => d.PortName == portName && d.DevAddr == addr))
                return DetectResult.AddressInUse;

            // The orders are routed by device name, so the new device sits in Devices while probed.
            var dev = new DeviceData(this, ea) { DeviceName = deviceName, PortName = portName, DevAddr = addr };
            Devices[deviceName] = dev;

            MsgData[] msgs = idRegisters.Select((r, i) => new MsgData(deviceName, "DetectDevice", CommOperType.READ, i, r, 1)).ToArray();
            int left = msgs.Length;
            var allAnswered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<MsgData> onAnswer = m =>
            {
                if (Array.IndexOf(msgs, m) >= 0 && System.Threading.Interlocked.Decrement(ref left) == 0)
                    allAnswered.TrySetResult(true);
            };
            var ev = ea.GetEvent<ModbusEvent>();
            ev.Subscribe(onAnswer, Prism.Events.ThreadOption.PublisherThread, false, m => m.callerId == "DetectDevice");
            bool ok;
            try
            {
                ok = msgs.All(m => ExecSingleOperation(m) == TransmissionResult.SUCCESS)
                    && await Task.WhenAny(allAnswered.Task, Task.Delay(DetectTimeout)) == allAnswered.Task
                    && msgs.All(m => m.result == CommOperResult.Done);
            }
            finally
            {
                ev.Unsubscribe(onAnswer);
            }

            if (!ok || !FamilyMap.Apply(maps, dev, new DeviceIdRegs(msgs)))
            {
                foreach (MsgData m in msgs)
                    m.cancelled = true;
                Devices.Remove(deviceName);
                log.Warn("Detection of device " + deviceName + " at " + portName + ":" + addr + " failed");
                return DetectResult.CommunicationError;
            }
            log.Info("Detected device " + deviceName + " (" + dev.DevFamily + ") at " + portName + ":" + addr);
            return DetectResult.OK;
        }

        /// <summary>Saves the ports and the devices (with their id registers) to one XML file.</summary>
        public void SaveConfiguration(string fileName)
        {
            var cfg = new ConfigurationPersistencyData();
            foreach (IPortBase p in Ports.Values)
                cfg.Ports.Add(p.PersistencyData);
            foreach (DeviceData d in Devices.Values)
                cfg.Devices.Add(new DevicePersistencyData(d.PortName, d.DeviceName, d.DevAddr, d.IdRegsVals));
            using (var fs = File.Create(fileName))
                new XmlSerializer(typeof(ConfigurationPersistencyData)).Serialize(fs, cfg);
            log.Info("Configuration saved to " + fileName);
        }

        /// <summary>
        /// Re-creates the saved ports (closed) and the devices from their saved id registers,
        /// without reading the devices.
        /// </summary>
        public void LoadConfiguration(string fileName)
        {
            ConfigurationPersistencyData cfg;
            using (var fs = File.OpenRead(fileName))
                cfg = (ConfigurationPersistencyData)new XmlSerializer(typeof(ConfigurationPersistencyData)).Deserialize(fs);
            foreach (PortPersistencyData p in cfg.Ports)
            {
                if (p.PType == PortType.TCP)
                    AddTCPPort(p.PortName, new TCPPortParams(p.SerSysPortName, p.SerSpeed));
                else
                    AddSerialPort(p.PortName, new SerialPortParams(p.SerSysPortName, p.SerSpeed));
            }
            foreach (DevicePersistencyData d in cfg.Devices)
            {
                var dev = new DeviceData(this, ea) { DeviceName = d.DeviceName, PortName = d.PortName, DevAddr = (byte)d.DevAddr };
                if (FamilyMap.Apply(maps, dev, d.IdRegs))
                    Devices[d.DeviceName] = dev;
                else
                    log.Warn("No register map for saved device " + d.DeviceName);
            }
            log.Info("Configuration loaded from " + fileName);
        }
    }

    /// <summary>The saved ports and devices, as one XML file.</summary>
    public class ConfigurationPersistencyData
    {
        public List<PortPersistencyData> Ports = new List<PortPersistencyData>();
        public List<DevicePersistencyData> Devices = new List<DevicePersistencyData>();
    }
}
