/*
 * Carries data for a Prism confirmation dialog about a device: a port list that starts empty and
 * is filled through the list itself, plus address, name and selection strings.
 */
using System.Collections.Generic;
using Prism.Interactivity.InteractionRequest;
using System.IO.Ports;
using Common;

namespace PortModule
{
    public class DetectDeviceNotification : Confirmation
    {
        public IList<string> Ports { get; private set; }
        public string DeviceAddress { get; set; }
        public string DeviceName { get; set; }
        public string SelectedItem { get; set; }
        /// <summary>
        /// Constructor of custome notification which displays choser of devices.
        /// </summary>
        public DetectDeviceNotification()
        {
            Ports = new List<string>();
            SelectedItem = null;
        }
    }
}
