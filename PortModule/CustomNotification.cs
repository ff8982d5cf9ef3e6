/*
 * Carries the choices for a Prism confirmation dialog that sets up a connection. The constructor
 * fills the serial port list from the ports present on the machine and fills a fixed list of
 * speeds. All selections start as null for the dialog to set.
 */
using Common;
using System.Collections.Generic;
using System.IO.Ports;
using Prism.Interactivity.InteractionRequest;

namespace PortModule
{
    public class CustomNotification : Confirmation, ICustomNotification
    {
        public IList<string> Items { get; private set; }
        public IList<string> ComPorts { get; private set; }
        public IList<string> PortSpeeds { get; private set; }
        public string SelectedItem { get; set; }
        public string SelectedPortItem { get; set; }
        public string SelectedSpeedItem { get; set; }
        public string UserPortName { get; set; }
        public string SelectedPage { get; set; }
        public string IPAddress { get; set; }
        public int TCPPort { get; set; }

        /// <summary>
        /// Settable only within this assembly, so outside code can read the hub but not replace it.
        /// </summary>
        public ICommunicationHub CommHub { get; internal set; }

        /// <summary>
        /// Constructor of custome notification which displays choser of devices.
        /// </summary>
        public CustomNotification()
        {
            Items = new List<string>();
            // A snapshot taken once at construction, so ports attached or removed later do not
            // appear.
            ComPorts = new List<string>(SerialPort.GetPortNames());
            PortSpeeds = new List<string>();
            CreateLists();
            SelectedItem = null;
            SelectedPortItem = null;
            SelectedSpeedItem = null;
            UserPortName = null;
        }
        private void CreateLists()
        {
            // Speeds are stored as strings in ascending order, from 9600 to 115200 baud.
            PortSpeeds.Add("9600");
            PortSpeeds.Add("19200");
            PortSpeeds.Add("38400");
            PortSpeeds.Add("57600");
            PortSpeeds.Add("115200");
        }
    }
}
