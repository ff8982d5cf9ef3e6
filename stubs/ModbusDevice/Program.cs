// Stand-in for a Modbus drive device: serves holding registers over Modbus TCP or Modbus RTU.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDevice
{
    /// <summary>
    /// One Modbus unit holding registers: answers 03 and 06, exception 02 for an address it does not
    /// hold, 01 for any other function. Frames for another unit get no answer.
    /// </summary>
    public class DeviceServer
    {
        private readonly byte unit;
        private readonly Dictionary<ushort, ushort> regs;
        private TcpListener listener;
        private SerialPort serial;
        private volatile bool stopped;

        public DeviceServer(byte unit, Dictionary<ushort, ushort> regs)
        {
            this.unit = unit;
            this.regs = regs;
        }

        /// <summary>Listens on 127.0.0.1 at port (0: any free one); returns the port.</summary>
        public int StartTcp(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (!stopped)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    new Thread(() => ServeTcp(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Serves Modbus RTU on a serial device (e.g. one end of a socat pty pair).</summary>
        public void StartRtu(string path, int baud)
        {
            serial = new SerialPort(path, baud);
            serial.Open();
            new Thread(ServeRtu) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stopped = true;
            listener?.Stop();
            serial?.Close();
        }

        private void ServeTcp(TcpClient c)
        {
            using (c)
            {
                NetworkStream s = c.GetStream();
                var header = new byte[7];
                while (Read(s.Read, header))
                {
                    var pdu = new byte[(header[4] << 8 | header[5]) - 1];
                    if (!Read(s.Read, pdu))
                        return;
                    if (header[6] != unit)
                        continue;
                    byte[] answer = Answer(pdu);
                    var frame = new byte[7 + answer.Length];
                    Array.Copy(header, frame, 7);
                    frame[4] = 0;
                    frame[5] = (byte)(answer.Length + 1);
                    answer.CopyTo(frame, 7);
                    s.Write(frame, 0, frame.Length);
                }
            }
        }

        private void ServeRtu()
        {
            // Requests for 03 and 06 are 8 bytes: unit, function, address, count or value, CRC.
            var frame = new byte[8];
            // Every request is read as exactly 8 bytes, so a request of any other length throws
            // off the framing. Modbus RTU instead separates frames by silence on the line.
            while (Read(serial.Read, frame))
            {
                if (Crc16(frame, 6) != (frame[6] | frame[7] << 8))
                {
                    serial.DiscardInBuffer();
                    continue;
                }
                if (frame[0] != unit)
                    continue;
                byte[] answer = Answer(frame[1..6]);
                var reply = new byte[answer.Length + 3];
                reply[0] = unit;
                answer.CopyTo(reply, 1);
                ushort crc = Crc16(reply, answer.Length + 1);
                reply[answer.Length + 1] = (byte)crc;
                reply[answer.Length + 2] = (byte)(crc >> 8);
                serial.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>Fills buf; false when the line is closed.</summary>
        private bool Read(Func<byte[], int, int, int> read, byte[] buf)
        {
            try
            {
                for (int n = 0; n < buf.Length; )
                {
                    int got = read(buf, n, buf.Length - n);
                    if (got == 0)
                        return false;
                    n += got;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (!stopped)
                    Console.Error.WriteLine("Line closed: " + ex.Message);
                return false;
            }
        }

        private byte[] Answer(byte[] pdu)
        {
            byte fn = pdu[0];
            if (fn != 3 && fn != 6)
                return new byte[] { (byte)(fn | 0x80), 1 };
            ushort addr = (ushort)(pdu[1] << 8 | pdu[2]);
            ushort arg = (ushort)(pdu[3] << 8 | pdu[4]);
            lock (regs)
            {
                if (fn == 6)
                {
                    if (!regs.ContainsKey(addr))
                        return new byte[] { 0x86, 2 };
                    regs[addr] = arg;
                    Console.WriteLine($"{addr} := {arg}");
                    return pdu;
                }
                // The count is not range-checked: 0 gives an empty answer, and 128 or more
                // overflows the byte count. A Modbus device answers exception 03 for a count
                // outside 1 to 125.
                var answer = new byte[2 + 2 * arg];
                answer[0] = 3;
                answer[1] = (byte)(2 * arg);
                for (int i = 0; i < arg; i++)
                {
                    if (!regs.TryGetValue((ushort)(addr + i), out ushort v))
                        return new byte[] { 0x83, 2 };
                    answer[2 + 2 * i] = (byte)(v >> 8);
                    answer[3 + 2 * i] = (byte)v;
                }
                return answer;
            }
        }

        private static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }

    public static class Program
    {
        private const string Usage = "ModbusDevice tcp PORT | rtu DEVICE [--baud N] [--unit N] [ADDR=VALUE ...]";

        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "tcp" && args[0] != "rtu"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            byte unit = 1;
            int baud = 19200;
            var regs = new Dictionary<ushort, ushort>();
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--unit")
                    unit = byte.Parse(args[++i]);
                else if (args[i] == "--baud")
                    baud = int.Parse(args[++i]);
                else
                {
                    string[] kv = args[i].Split('=');
                    regs[ushort.Parse(kv[0])] = ushort.Parse(kv[1]);
                }
            }
            var device = new DeviceServer(unit, regs);
            if (args[0] == "tcp")
                Console.WriteLine($"Modbus TCP on 127.0.0.1:{device.StartTcp(int.Parse(args[1]))}, unit {unit}, Ctrl+C ends");
            else
            {
                device.StartRtu(args[1], baud);
                Console.WriteLine($"Modbus RTU on {args[1]} at {baud} baud, unit {unit}, Ctrl+C ends");
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
