/*
 * Sends orders through CommunicationHub to local DeviceServer instances over TCP, and over a
 * serial pty pair made by socat, then checks what comes back. ExecSingleOperation only queues an
 * order and returns a TransmissionResult at once; the answered MsgData arrives later on
 * ModbusEvent. Run joins these two steps with a filtered subscription and a TaskCompletionSource.
 * Devices are put into hub.Devices by hand rather than found by detection. Other tests cover queue
 * priority, CPS reservation, notifications and the Unity module.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common;
using ModbusDevice;
using Prism.Events;
using Unity;
using Xunit;

namespace Common.Tests
{
    /// <summary>Orders through the hub to the Modbus device stand-in, as the program sends them.</summary>
    public class HubTests : IDisposable
    {
        private readonly EventAggregator ea = new EventAggregator();
        private readonly CommunicationHub hub;
        private readonly List<DeviceServer> devices = new List<DeviceServer>();
        /// <summary>
        /// Set only by the serial test; Dispose kills it when set.
        /// </summary>
        private Process socat;
        /// <summary>
        /// Empty by default, so tests that never start socat have no links to delete.
        /// </summary>
        private string[] ptyLinks = new string[0];

        public HubTests()
        {
            hub = new CommunicationHub(ea);
        }

        public void Dispose()
        {
            foreach (IPortBase port in hub.Ports.Values)
                port.Close();
            foreach (DeviceServer d in devices)
                d.Stop();
            if (socat != null)
            {
                socat.Kill();
                socat.WaitForExit(2000);
            }
            foreach (string link in ptyLinks)
                File.Delete(link);
        }

        private DeviceServer NewDevice()
        {
            // The server answers unit 1 only. Registers 3000 and 3001 read as 17 and 18, and 3015
            // is the register the write test changes.
            var d = new DeviceServer(1, new Dictionary<ushort, ushort> { { 3000, 17 }, { 3001, 18 }, { 3015, 40 } });
            devices.Add(d);
            return d;
        }

        private IPortBase OpenTcpPort()
        {
            IPortBase port = hub.AddTCPPort("tcp", new TCPPortParams("127.0.0.1", NewDevice().StartTcp(0)));
            Assert.True(hub.OpenPort("tcp"));
            return port;
        }

        // Put in by hand, as detection does.
        private void AddDevice(string name, string portName, byte addr)
        {
            // Orders name a device, and ExecSingleOperation refuses a name missing from Devices
            // with UnknownDevice.
            hub.Devices[name] = new DeviceData(hub, ea) { DeviceName = name, PortName = portName, DevAddr = addr };
        }

        /// <summary>Queues the order and waits (bounded) for it to come back on ModbusEvent.</summary>
        private MsgData Run(MsgData msg)
        {
            // RunContinuationsAsynchronously stops continuations from running inside TrySetResult
            // on the hub's publishing thread.
            var back = new TaskCompletionSource<MsgData>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<MsgData> onBack = m => back.TrySetResult(m);
            // The subscription is made before the order is queued, so an early answer cannot be
            // missed. The filter lets only the order handed in complete the wait.
            ea.GetEvent<ModbusEvent>().Subscribe(onBack, ThreadOption.PublisherThread, false, m => m == msg);
            try
            {
                Assert.Equal(TransmissionResult.SUCCESS, hub.ExecSingleOperation(msg));
                Assert.True(back.Task.Wait(5000), "the order did not come back");
                return back.Task.Result;
            }
            finally
            {
                // Unsubscribing in finally means a failed assert leaves no handler behind for
                // later Run calls in the same test.
                ea.GetEvent<ModbusEvent>().Unsubscribe(onBack);
            }
        }

        private void ReadAndWrite(IPortBase port)
        {
            AddDevice("drive", port.PortName, 1);
            MsgData read = Run(new MsgData("drive", "test", CommOperType.READ, 1, 3000, 2));
            Assert.Equal(CommOperResult.Done, read.Result);
            Assert.Equal(new ushort[] { 17, 18 }, read.val);
            // The timestamps follow the order's path: queued, then sent, then answered.
            Assert.True(read.OrderTime <= read.PhySendTime && read.PhySendTime <= read.GotAnswerTime);
            Assert.True(read.RoundtripTime > 0);

            // ExternalControl is a write kind that carries its value, so 55 is written to 3015.
            MsgData write = Run(new MsgData("drive", "test", CommOperType.ExternalControl, 2, 3015, 1, 0, true, 55));
            Assert.Equal(CommOperResult.Done, write.Result);
            Assert.Equal(new ushort[] { 55 }, Run(new MsgData("drive", "test", CommOperType.Read, 3, 3015, 1)).val);
            // Three orders were answered: the read, the write and the read-back.
            Assert.Equal(3, port.Statistics.Successful);
        }

        [Fact]
        public void TcpReadAndWriteComeBackDone()
        {
            ReadAndWrite(OpenTcpPort());
        }

        [Fact]
        public void SerialReadAndWriteComeBackDone()
        {
            string a = Path.Combine(Path.GetTempPath(), "dorvador-" + Guid.NewGuid().ToString("N"));
            string b = a + "-device";
            ptyLinks = new[] { a, b };
            // socat links two ptys like a null-modem cable: the hub opens a, and the RTU server
            // listens on b.
            socat = Process.Start("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}");
            var watch = Stopwatch.StartNew();
            // The links appear only once socat has made both ptys, so this polls every 20 ms for
            // up to 5 s.
            while (!File.Exists(a) || !File.Exists(b))
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "socat made no pty pair");
                Thread.Sleep(20);
            }
            NewDevice().StartRtu(b, 19200);
            IPortBase port = hub.AddSerialPort("com", new SerialPortParams(a, 19200));
            Assert.True(hub.OpenPort("com"));
            ReadAndWrite(port);
        }

        [Fact]
        public void RefusedRegisterComesBackError()
        {
            IPortBase port = OpenTcpPort();
            AddDevice("drive", "tcp", 1);
            MsgData read = Run(new MsgData("drive", "test", CommOperType.READ, 1, 4000, 1));
            Assert.Equal(CommOperResult.Error, read.Result);
            // 4000 is not in the server's map. Modbus exception code 2 means illegal data address,
            // and it comes back as text in ErrorCode.
            Assert.Equal("2", read.ErrorCode);
            Assert.Equal(1, port.Statistics.Error);
        }

        [Fact]
        public void SilentDeviceComesBackTimeout()
        {
            IPortBase port = OpenTcpPort();
            AddDevice("silent", "tcp", 7);   // the stand-in serves unit 1 only
            MsgData read = Run(new MsgData("silent", "test", CommOperType.READ, 1, 3000, 1));
            // Unit 7 never answers, so the order ends as Timeout, and GotAnswerTime is still set
            // at or after the send.
            Assert.Equal(CommOperResult.Timeout, read.Result);
            Assert.True(read.GotAnswerTime >= read.PhySendTime);
            Assert.Equal(1, port.Statistics.Timeout);
            AddDevice("drive", "tcp", 1);
            // The port keeps working after a timeout, and an order to unit 1 is answered.
            Assert.Equal(CommOperResult.Done, Run(new MsgData("drive", "test", CommOperType.READ, 2, 3000, 1)).Result);
        }

        [Fact]
        public void OrdersRefusedForUnknownDeviceClosedPortAndFullQueue()
        {
            // The device name is checked first, before any port even exists.
            Assert.Equal(TransmissionResult.UnknownDevice, hub.ExecSingleOperation(new MsgData("nobody", "test", CommOperType.READ, 1, 3000, 1)));
            IPortBase port = hub.AddTCPPort("tcp", new TCPPortParams("127.0.0.1", NewDevice().StartTcp(0)));
            AddDevice("silent", "tcp", 7);
            // The port is added but not opened.
            Assert.Equal(TransmissionResult.PortClosed, hub.ExecSingleOperation(new MsgData("silent", "test", CommOperType.READ, 1, 3000, 1)));

            // The worker waits on its first order's answer while the low priority queue fills.
            Assert.True(hub.OpenPort("tcp"));
            TransmissionResult res = TransmissionResult.SUCCESS;
            // The bound keeps the loop finite if QueueFull never comes; the loop stops at the
            // first result that is not SUCCESS.
            for (int i = 0; i < 2 * port.OutputQSize + 2 && res == TransmissionResult.SUCCESS; i++)
                res = hub.ExecSingleOperation(new MsgData("silent", "test", CommOperType.READ, i, 3000, 1));
            Assert.Equal(TransmissionResult.QueueFull, res);
            // QueueFull is counted once, for the single refused order.
            Assert.Equal(1, port.Statistics.QueueFull);
            // A WRITE built with true in the eighth place is still accepted while the reads have
            // filled their queue.
            Assert.Equal(TransmissionResult.SUCCESS, hub.ExecSingleOperation(new MsgData("silent", "test", CommOperType.WRITE, 0, 3000, 1, 0, true, 1)));
        }

        [Fact]
        public void WorkerTakesHighPriorityFirstAndSkipsCancelled()
        {
            IPortBase port = hub.AddTCPPort("tcp", new TCPPortParams("127.0.0.1", NewDevice().StartTcp(0)));
            AddDevice("drive", "tcp", 1);
            var low = new MsgData("drive", "test", CommOperType.READ, 1, 3000, 1);
            var cancelled = new MsgData("drive", "test", CommOperType.READ, 2, 3000, 1, 0, true) { cancelled = true };
            var high = new MsgData("drive", "test", CommOperType.READ, 3, 3000, 1, 0, true);
            // Queued before the worker starts, so it finds all three waiting.
            port.Queues.pair[1].Add(low);
            // The worker takes from pair[0] before pair[1], so high comes back before low even
            // though low was added first.
            port.Queues.pair[0].Add(cancelled);
            port.Queues.pair[0].Add(high);
            var back = new BlockingCollection<MsgData>();
            // BlockingCollection hands answers from the publishing thread to the test thread.
            ea.GetEvent<ModbusEvent>().Subscribe(back.Add);
            Assert.True(hub.OpenPort("tcp"));
            Assert.True(back.TryTake(out MsgData first, 5000));
            Assert.True(back.TryTake(out MsgData second, 5000));
            Assert.Equal(new[] { high, low }, new[] { first, second });
            // The cancelled order is neither sent nor published, so nothing more arrives within
            // 300 ms.
            Assert.False(back.TryTake(out _, 300));
        }

        [Fact]
        public void CommonModuleRegistersOneHub()
        {
            var container = new Unity.UnityContainer();
            container.RegisterInstance<IEventAggregator>(ea);
            new CommonModule(container).Initialize();
            // Resolving twice gives the same object, so Initialize registers a single shared hub.
            Assert.Same(container.Resolve<ICommunicationHub>(), container.Resolve<ICommunicationHub>());
        }

        [Fact]
        public void NotificationsAndMessagesReachTheShellAsTitleAndText()
        {
            var shown = new List<string>();
            // Only SHOW_MESSAGE events are kept; their arguments hold the title and the text
            // joined by a newline.
            ea.GetEvent<AppEvent>().Subscribe(ad => shown.Add(ad.arguments), ThreadOption.PublisherThread, false, ad => ad.appOperType == "SHOW_MESSAGE");
            hub.ShowNotification(NotifType.Warning, "queue full");
            hub.ShowNotification(NotifType.ERROR, "no device");
            hub.ShowMessage("ERROR", "cannot save");
            // ShowNotification turns its type into a title (Warning, Error), while ShowMessage
            // uses the title it is given unchanged.
            Assert.Equal(new[] { "Warning\nqueue full", "Error\nno device", "ERROR\ncannot save" }, shown);
        }

        [Fact]
        public void ReserveCPSRefusesPastPortCPSAndFreeCPSGivesItBack()
        {
            // This port is never opened, which shows that reserving works on a closed port.
            IPortBase port = hub.AddSerialPort("com", new SerialPortParams("/dev/null", 19200));
            double cps = port.PortCPS;
            Assert.True(port.ReserveCPS(0.75 * cps));
            // 0.75 plus 0.5 goes past the whole PortCPS, so the request is refused and the
            // reserved share stays at 0.75.
            Assert.False(port.ReserveCPS(0.5 * cps));
            Assert.Equal(0.75, port.AllocatedPortCPSPercent, 6);
            port.FreeCPS(0.75 * cps);
            Assert.Equal(0, port.AllocatedPortCPSPercent, 6);
            // Once the 0.75 is freed, the same 0.5 that was refused now fits.
            Assert.True(port.ReserveCPS(0.5 * cps));
        }
    }
}
