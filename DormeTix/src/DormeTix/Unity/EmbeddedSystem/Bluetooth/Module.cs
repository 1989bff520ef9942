/*
 * Holds a Bluetooth module's settings as a plain mutable record; the DEFAULT getter builds a new
 * instance on each read, so changing one returned default never alters later ones.
 */
using DormeTix.Unity.EmbeddedSystem.IO;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth
{
    public class Module
    {
        public static string DEFAULT_ADDRESS = "00:00:00:00:00:00";

        /// <summary>
        /// The initializer leaves type unset, so it keeps its enum default value.
        /// </summary>
        public static Module DEFAULT
        {
            get
            {
                return new Module()
                {
                    name = "ROBO",
                    address = DEFAULT_ADDRESS,
                    baudrate = Baudrate._115200,
                    pinCode = "1234"
                };
            }
        }

        public ModuleType type { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public Baudrate baudrate { get; set; }
        public string pinCode { get; set; }

        public Module()
        {
        }

        public Module(ModuleType type)
        {
            this.type = type;
        }
    }
}
