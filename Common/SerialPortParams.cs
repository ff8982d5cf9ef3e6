/*
 * Holds a serial port name and baud rate; a null port name throws ArgumentNullException.
 */
using System;

namespace Common
{
    public class SerialPortParams
    {
        public string comPort;
        public int baudRate;

        public SerialPortParams(string comPort, int baudRate)
        {
            this.comPort = comPort ?? throw new ArgumentNullException(nameof(comPort));
            this.baudRate = baudRate;
        }
    }
}
