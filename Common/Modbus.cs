using System;

namespace Common
{
    /// <summary>Modbus request and answer PDUs (function 03 and 06) and the RTU CRC16.</summary>
    public static class Modbus
    {
        public const byte ReadHoldingRegisters = 0x03;
        public const byte WriteSingleRegister = 0x06;

        /// <summary>The request PDU of an order: 06 with val[0] for a write (val set), else 03 for regCnt registers.</summary>
        public static byte[] Request(MsgData msg)
        {
            if (msg.val != null)
                return new byte[] { WriteSingleRegister, (byte)(msg.regAddr >> 8), (byte)msg.regAddr, (byte)(msg.val[0] >> 8), (byte)msg.val[0] };
            return new byte[] { ReadHoldingRegisters, (byte)(msg.regAddr >> 8), (byte)msg.regAddr, (byte)(msg.regCnt >> 8), (byte)msg.regCnt };
        }

        /// <summary>Length of the whole answer PDU, known from its first two bytes (function, byte count or first data byte).</summary>
        public static int AnswerLength(byte function, byte second)
        {
            if ((function & 0x80) != 0) return 2;
            return function == ReadHoldingRegisters ? 2 + second : 5;
        }

        /// <summary>The register values of a 03 answer PDU.</summary>
        public static ushort[] ReadValues(byte[] pdu)
        {
            var vals = new ushort[pdu[1] / 2];
            for (int i = 0; i < vals.Length; i++)
                vals[i] = (ushort)((pdu[2 + 2 * i] << 8) | pdu[3 + 2 * i]);
            return vals;
        }

        public static ushort Crc16(byte[] data, int count)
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

        /// <summary>An RTU frame: address, PDU, CRC low byte first.</summary>
        public static byte[] RtuFrame(byte addr, byte[] pdu)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = addr;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, pdu.Length + 1);
            frame[pdu.Length + 1] = (byte)crc;
            frame[pdu.Length + 2] = (byte)(crc >> 8);
            return frame;
        }
    }
}
