/*
 * Serializable name and address pair parsed from plugin JSON; the constructor gives devices known
 * only by address the name UNKNOWN.
 */
using System;

namespace DormeTix.Unity.Engine.IO
{
    /// <summary>
    /// Bluetooth Device information
    /// </summary>
    [Serializable]
    public class BluetoothDevice
    {
        public string name;
        public string address;

        public BluetoothDevice(string address)
        {
            this.name = "UNKNOWN";
            this.address = address;
        }
    }
}
