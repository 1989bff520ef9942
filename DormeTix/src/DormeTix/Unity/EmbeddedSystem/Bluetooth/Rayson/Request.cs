/*
 * Builds the byte payloads for the text commands sent to the module. Each subclass constructor
 * picks one fixed command string, sometimes with an argument, and stores its UTF-8 encoding in the
 * inherited bytes field through GetCommandBytes. Constructors that take a value first check it or
 * map it to a command code. If the text is empty or the enum value is unmapped, they return early,
 * and this constructor never assigns bytes.
 */
using System.Text;
using DormeTix.Unity.EmbeddedSystem.IO;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Rayson
{
    internal class Request : DormeTix.Unity.EmbeddedSystem.IO.Request
    {
        /// <summary>
        /// Appends the carriage return that ends each command before encoding, so callers pass the
        /// bare text; for example, "AT" becomes the three bytes 0x41 0x54 0x0D.
        /// </summary>
        internal static byte[] GetCommandBytes(string command)
        {
            command = $"{command}\r";
            return Encoding.UTF8.GetBytes(command);
        }
    }

    internal class ResetRequest : Request
    {
        internal ResetRequest()
        {
            bytes = GetCommandBytes("ATZ0");
        }
    }
    
    internal class EnterCommandModeRequest : Request
    {
        internal EnterCommandModeRequest()
        {
            bytes = GetCommandBytes("AT");
        }
    }

    internal class GetNameRequest : Request
    {
        internal GetNameRequest()
        {
            bytes = GetCommandBytes("ATN?");
        }
    }

    internal class SetNameRequest : Request
    {
        internal SetNameRequest(string name)
        {
            // A null or empty name returns before bytes is assigned, so no command is built;
            // otherwise "Box" yields "ATN=Box\r".
            if (string.IsNullOrEmpty(name)) { return; }

            bytes = GetCommandBytes($"ATN={name}");
        }
    }

    internal class GetAddressRequest : Request
    {
        internal GetAddressRequest()
        {
            bytes = GetCommandBytes("ATB?");
        }
    }

    internal class GetBaudrateRequest : Request
    {
        internal GetBaudrateRequest()
        {
            bytes = GetCommandBytes("ATL?");
        }
    }

    internal class SetBaudrateRequest : Request
    {
        internal SetBaudrateRequest(Baudrate baudrate)
        {
            string code;
            // Only four rates have codes: 9600→ATL1, 19200→ATL2, 57600→ATL4, 115200→ATL5. Any
            // other Baudrate value falls to default and returns without assigning bytes.
            switch (baudrate)
            {
                case Baudrate._9600:
                    {
                        code = "ATL1";
                        break;
                    }
                case Baudrate._19200:
                    {
                        code = "ATL2";
                        break;
                    }
                case Baudrate._57600:
                    {
                        code = "ATL4";
                        break;
                    }
                case Baudrate._115200:
                    {
                        code = "ATL5";
                        break;
                    }
                default:
                    {
                        return;
                    }
            }

            bytes = GetCommandBytes(code);
        }
    }

    internal class GetModeRequest : Request
    {
        internal GetModeRequest()
        {
            bytes = GetCommandBytes("ATR?");
        }
    }

    internal class DisablePinCodeRequest : Request
    {
        internal DisablePinCodeRequest()
        {
            bytes = GetCommandBytes("ATP0");
        }
    }

    internal class SetModeRequest : Request
    {
        internal SetModeRequest(ModuleMode mode)
        {
            string code;

            // MASTER maps to ATR0 and SLAVE to ATR1; any other ModuleMode value returns without
            // assigning bytes.
            switch (mode)
            {
                case ModuleMode.MASTER:
                    {
                        code = "ATR0";
                        break;
                    }
                case ModuleMode.SLAVE:
                    {
                        code = "ATR1";
                        break;
                    }
                default:
                    {
                        return;
                    }
            }

            bytes = GetCommandBytes(code);
        }
    }

    internal class SetAutoConnectModeRequest : Request
    {
        internal SetAutoConnectModeRequest(bool isEnable)
        {
            // The mapping is inverted: true sends ATO0 and false sends ATO1, so swapping the
            // literals would reverse the setting.
            string code = isEnable ? "ATO0" : "ATO1";

            bytes = GetCommandBytes(code);
        }
    }

    internal class ClearPairAddressRequest : Request
    {
        internal ClearPairAddressRequest()
        {
            bytes = GetCommandBytes("ATD0");
        }
    }

    internal class SetPairAddressRequest : Request
    {
        internal SetPairAddressRequest(string address)
        {
            // A null or empty address returns before bytes is assigned.
            if (string.IsNullOrEmpty(address)) { return; }

            // Colons are stripped before sending, so "12:34" becomes "ATD=1234\r".
            bytes = GetCommandBytes($"ATD={address.Replace(":", "")}");
        }
    }
}
