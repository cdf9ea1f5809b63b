/*
 * Public-field holder pairing a control and a device entry with an address range, a running flag
 * and a start time.
 */
using System;

namespace IonConfigTool
{
    internal class ThreadContext
    {
        public DiscoveryUserControl UserControl;
        public DeviceEntry Entry;
        public IPAddressEx StartAddress;
        public IPAddressEx EndAddress;
        public bool IsRunning;
        public string AddressRange = String.Empty;
        /// <summary>
        /// Set once, when the object is constructed.
        /// </summary>
        public DateTime StartTime = DateTime.Now;
    }
}
