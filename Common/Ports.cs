/*
 * Carries Modbus orders over the line. Each PortBase owns two bounded queues. Between Open and
 * Close it runs one background thread that takes orders, pair[0] first, and passes each through
 * the subclass's Transact. The thread then records the result, timings and statistics on the
 * MsgData and publishes it on ModbusEvent. SerialModbusPort frames requests as RTU with a CRC16;
 * TCPModbusPort wraps them in an MBAP header and reconnects after a failed exchange. CPS
 * reservation is bookkeeping against PortCPS, kept under a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using log4net;
using Prism.Events;

namespace Common
{
    /// <summary>
    /// What serial and TCP ports share: the order queues, the statistics, the CPS accounting and the
    /// one worker thread that sends the queued orders while the port is open.
    /// </summary>
    public abstract class PortBase : IPortBase
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(PortBase));
        /// <summary>How long to wait for a device's answer, in ms.</summary>
        protected const int AnswerTimeout = 1000;
        private readonly ICommunicationHub ch;
        private readonly IEventAggregator ea;
        /// <summary>
        /// Guards reservedCPS so the check and the add in ReserveCPS happen as one step.
        /// </summary>
        private readonly object cpsLock = new object();
        private double reservedCPS;
        private Thread worker;
        /// <summary>
        /// volatile so the worker sees Close clearing it on its next loop check.
        /// </summary>
        private volatile bool running;

        protected PortBase(string portName, PortType pType, ICommunicationHub ch, IEventAggregator ea)
        {
            PortName = portName;
            PType = pType;
            this.ch = ch;
            this.ea = ea;
            // Each of the two queues holds at most 100 orders; ExecSingleOperation refuses any
            // beyond that with QueueFull.
            OutputQSize = 100;
            Queues = new QueuesPair(OutputQSize);
            Statistics = new PortStatistics();
        }

        public string PortName { get; }
        public PortType PType { get; }
        public abstract string Parameters { get; }
        public abstract PortPersistencyData PersistencyData { get; }
        public bool IsOpen { get; private set; }
        public int OutputQSize { get; }
        public QueuesPair Queues { get; }
        public PortStatistics Statistics { get; }
        public abstract double PortCPS { get; }

        public double AllocatedPortCPSPercent
        {
            // A fraction, not a percent: e.g. 30 reserved against a PortCPS of 120 gives 0.25.
            get { lock (cpsLock) return reservedCPS / PortCPS; }
        }

        public bool ReserveCPS(double cps)
        {
            lock (cpsLock)
            {
                // Example: with PortCPS 128 and 100 reserved, asking for 30 gives 130 > 128, so it
                // returns false and changes nothing; asking for 28 reaches exactly 128, which is
                // allowed.
                if (reservedCPS + cps > PortCPS)
                    return false;
                reservedCPS += cps;
                return true;
            }
        }

        public void FreeCPS(double cps)
        {
            lock (cpsLock) reservedCPS -= cps;
        }

        public bool Open()
        {
            // An already open port returns true without starting a second worker.
            if (IsOpen)
                return true;
            try
            {
                // When OpenLine throws, IsOpen stays false and no worker starts, so Open can be
                // tried again.
                OpenLine();
            }
            catch (Exception ex)
            {
                log.Error($"Port {PortName} ({Parameters}) could not be opened", ex);
                return false;
            }
            // Both flags are set before the worker starts, so its loop runs at once and
            // ExecSingleOperation accepts orders.
            running = true;
            IsOpen = true;
            worker = new Thread(Work) { IsBackground = true, Name = "Port " + PortName };
            worker.Start();
            log.Info($"Port {PortName} ({Parameters}) open");
            return true;
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            // IsOpen is cleared first, so ExecSingleOperation refuses new orders with PortClosed
            // while the worker finishes.
            IsOpen = false;
            running = false;
            // Waits for the worker to finish its current order and leave the loop, so CloseLine
            // never runs during a Transact. Orders still queued stay there and are sent after the
            // next Open.
            worker.Join();
            CloseLine();
            log.Info($"Port {PortName} closed");
        }

        protected abstract void OpenLine();
        protected abstract void CloseLine();
        /// <summary>Sends a request PDU to the device at addr and returns its answer PDU; TimeoutException when none comes in time.</summary>
        protected abstract byte[] Transact(byte addr, byte[] pdu);

        private void Work()
        {
            while (running)
            {
                // The non-blocking take from pair[0] gives priority-1 orders precedence. Only when
                // that queue is empty does TryTakeFromAny wait up to 50 ms on both queues; it
                // returns -1 on timeout, so running is checked at least that often.
                if (!Queues.pair[0].TryTake(out MsgData msg) && BlockingCollection<MsgData>.TryTakeFromAny(Queues.pair, out msg, 50) < 0)
                    continue;
                // Cancelled orders, such as those of a failed detection, are dropped without being
                // sent or published.
                if (msg.cancelled)
                    continue;
                Execute(msg);
                // Published on the worker thread for every executed order, whatever its Result;
                // subscribers tell orders apart by callerId and by the MsgData instance.
                ea.GetEvent<ModbusEvent>().Publish(msg);
            }
        }

        private void Execute(MsgData msg)
        {
            var watch = Stopwatch.StartNew();
            msg.PhySendTime = DateTime.Now;
            try
            {
                // If the device left Devices after the order was queued, the lookup throws and the
                // order ends as Error in the catch below.
                byte[] answer = Transact(ch.Devices[msg.deviceId].DevAddr, Modbus.Request(msg));
                // The high bit of the function code marks a Modbus exception answer, whose second
                // byte is the exception code, e.g. 0x83 followed by 02.
                if ((answer[0] & 0x80) != 0)
                {
                    msg.Result = CommOperResult.Error;
                    msg.ErrorCode = answer[1].ToString();
                    Interlocked.Increment(ref Statistics.Error);
                    log.Warn($"{PortName}: device {msg.deviceId} refused register {msg.regAddr}, exception {answer[1]}");
                }
                else
                {
                    // A write already carries its value, so only reads take val from the answer.
                    if (msg.val == null)
                        msg.val = Modbus.ReadValues(answer);
                    msg.Result = CommOperResult.Done;
                    Interlocked.Increment(ref Statistics.Successful);
                }
            }
            catch (TimeoutException)
            {
                msg.Result = CommOperResult.Timeout;
                msg.ErrorCode = "Timeout";
                Interlocked.Increment(ref Statistics.Timeout);
                log.Warn($"{PortName}: no answer from device {msg.deviceId}");
            }
            catch (Exception ex)
            {
                msg.Result = CommOperResult.Error;
                msg.ErrorCode = ex.Message;
                Interlocked.Increment(ref Statistics.Error);
                log.Error($"{PortName}: order {msg.operId} for device {msg.deviceId} failed", ex);
            }
            // Set for every outcome, timeouts and errors included; RoundtripTime spans the whole
            // Transact, in ms.
            msg.GotAnswerTime = DateTime.Now;
            msg.RoundtripTime = watch.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>A serial port speaking Modbus RTU.</summary>
    public class SerialModbusPort : PortBase
    {
        /// <summary>Bytes on the line for one order: a read request (8) and its one-register answer (7).</summary>
        private const int OrderBytes = 15;
        private readonly SerialPortParams prms;
        private readonly SerialPort sp;

        public SerialModbusPort(string portName, SerialPortParams prms, ICommunicationHub ch, IEventAggregator ea)
            : base(portName, PortType.Serial, ch, ea)
        {
            this.prms = prms;
            // Each sp.Read throws TimeoutException after 1000 ms without data, and Execute counts
            // that as a Timeout.
            sp = new SerialPort(prms.comPort, prms.baudRate) { ReadTimeout = AnswerTimeout, WriteTimeout = AnswerTimeout };
        }

        public override string Parameters => $"{prms.comPort}, {prms.baudRate}";
        public override PortPersistencyData PersistencyData => new PortPersistencyData(PortName, PType, prms.comPort, prms.baudRate);
        // 10 bits a byte on the line: start, 8 data, stop.
        public override double PortCPS => prms.baudRate / (10.0 * OrderBytes);

        protected override void OpenLine() => sp.Open();
        protected override void CloseLine() => sp.Close();

        protected override byte[] Transact(byte addr, byte[] pdu)
        {
            // Drops stale bytes, such as a late answer to an earlier order, so they are not read
            // as this order's answer.
            sp.DiscardInBuffer();
            byte[] request = Modbus.RtuFrame(addr, pdu);
            sp.Write(request, 0, request.Length);
            var frame = new byte[3];
            ReadInto(frame, 0);
            // Example: a 03 answer with byte count 2 gives a PDU length of 4, so the frame is 7
            // bytes (address, PDU, two CRC bytes); an exception answer with function 0x83 gives a
            // PDU length of 2 and a 5-byte frame.
            int pduLength = Modbus.AnswerLength(frame[1], frame[2]);
            Array.Resize(ref frame, pduLength + 3);
            ReadInto(frame, 3);
            // The CRC covers the address and the PDU, and its low byte comes first on the line.
            if (Modbus.Crc16(frame, pduLength + 1) != (frame[pduLength + 1] | frame[pduLength + 2] << 8))
                throw new IOException("CRC error in the answer");
            if (frame[0] != addr)
                throw new IOException($"Answer from address {frame[0]} instead of {addr}");
            // Copies bytes 1 through pduLength, which is the PDU without the address and the CRC.
            return frame[1..(pduLength + 1)];
        }

        private void ReadInto(byte[] buf, int from)
        {
            // Read may return fewer bytes than asked for, so it loops until the buffer is full; a
            // timeout throws out of the loop.
            while (from < buf.Length)
                from += sp.Read(buf, from, buf.Length - from);
        }
    }

    /// <summary>A TCP connection speaking Modbus TCP (MBAP header).</summary>
    public class TCPModbusPort : PortBase
    {
        /// <summary>TCP has no baud rate: a fixed figure of orders per second.</summary>
        private const double TcpCPS = 200;
        private readonly TCPPortParams prms;
        private TcpClient client;
        /// <summary>
        /// Incremented for each request and wraps from 65535 to 0; the answer must echo it.
        /// </summary>
        private ushort transactionId;

        public TCPModbusPort(string portName, TCPPortParams prms, ICommunicationHub ch, IEventAggregator ea)
            : base(portName, PortType.TCP, ch, ea)
        {
            this.prms = prms;
        }

        public override string Parameters => $"{prms.ipAddress}:{prms.port}";
        // A TCP port saves its IP address as the system port name and its TCP port as the speed.
        public override PortPersistencyData PersistencyData => new PortPersistencyData(PortName, PType, prms.ipAddress, prms.port);
        public override double PortCPS => TcpCPS;

        protected override void OpenLine()
        {
            client = new TcpClient { ReceiveTimeout = AnswerTimeout, SendTimeout = AnswerTimeout };
            // If no connection is made within AnswerTimeout, the half-made client is closed and
            // OpenLine throws, which Open turns into false.
            if (!client.ConnectAsync(prms.ipAddress, prms.port).Wait(AnswerTimeout))
            {
                CloseLine();
                throw new TimeoutException($"No connection to {Parameters}");
            }
        }

        protected override void CloseLine()
        {
            client?.Close();
            client = null;
        }

        protected override byte[] Transact(byte addr, byte[] pdu)
        {
            // After a failed exchange CloseLine left client null, so the next order reconnects
            // here; a connect that times out reaches Execute as a Timeout.
            if (client == null)
                OpenLine();
            ushort tid = ++transactionId;
            var request = new byte[7 + pdu.Length];
            request[0] = (byte)(tid >> 8);
            request[1] = (byte)tid;
            // Bytes 2 and 3 (protocol id) and byte 4 stay 0. Byte 5 counts the unit id plus the
            // PDU, e.g. 6 for a 5-byte 03 request.
            request[5] = (byte)(pdu.Length + 1);
            request[6] = addr;
            pdu.CopyTo(request, 7);
            try
            {
                NetworkStream s = client.GetStream();
                s.Write(request, 0, request.Length);
                byte[] header = ReadBytes(s, 7);
                // Header bytes 4 and 5 count the unit id and the PDU, so the PDU alone is one byte
                // fewer.
                byte[] answer = ReadBytes(s, (header[4] << 8 | header[5]) - 1);
                // The answer must echo both the transaction id and the unit id of the request.
                if (header[0] != request[0] || header[1] != request[1] || header[6] != addr)
                    throw new IOException("Answer does not match the request");
                return answer;
            }
            catch (Exception ex)
            {
                // A late answer would be taken for the next order's: start on a new connection.
                CloseLine();
                // A receive timeout arrives as an IOException wrapping a SocketException with
                // TimedOut. It is rethrown as TimeoutException so that Execute counts a Timeout
                // and not an Error.
                if (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
                    throw new TimeoutException(ex.Message, ex);
                throw;
            }
        }

        private static byte[] ReadBytes(NetworkStream s, int count)
        {
            var buf = new byte[count];
            for (int n = 0; n < count; )
            {
                int got = s.Read(buf, n, count - n);
                // A Read that returns 0 means the remote end closed the connection; without this
                // check the loop would never end.
                if (got == 0)
                    throw new IOException("Connection closed by the device");
                n += got;
            }
            return buf;
        }
    }
}
