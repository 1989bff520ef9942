/*
 * Declares, over a serial-port base, the abstract operations a concrete Bluetooth module driver
 * must supply to read and change the module's settings, pair it and restart it; nothing is
 * implemented here, and most operations report success as a bool.
 */
using DormeTix.Unity.EmbeddedSystem.IO;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth
{
    using DormeTix.Unity.EmbeddedSystem.IO;
    using UnityEngine;

    public abstract class Controller : SimpleSerialPort
    {
        public abstract ModuleType type { get; }
        /// <summary>
        /// Returns the settings as one Module, which SetModuleInformation can take back after
        /// edits.
        /// </summary>
        public abstract Module GetModuleInformation();
        public abstract bool SetModuleInformation(Module module);
        public abstract bool FactoryReset();
        public abstract bool Pair(Module slave, bool isMaster = false);
        public abstract bool Unpair();
        public abstract bool EnterCommandMode();
        public abstract bool Reset();
        public abstract bool Reboot();
        public abstract string GetName();
        public abstract bool SetName(string name);
        public abstract string GetAddress();
        public abstract Baudrate GetBaudrate();
        public abstract bool SetBaudrate(Baudrate baudrate);
    }
}
