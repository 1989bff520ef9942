/*
 * Builds the AT command bytes sent to the module. Each request class sets the inherited bytes
 * field in its constructor to the UTF-8 encoding of one command followed by CR LF. Setter requests
 * encode their argument as a suffix or digit on the command. An unsupported or empty argument
 * leaves bytes unassigned.
 */
using DormeTix.Unity.EmbeddedSystem.IO;
using System.Text;
using Request_Base = DormeTix.Unity.EmbeddedSystem.IO.Request;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen
{
    internal class Request : Request_Base
    {
        /// <summary>
        /// Appends CR LF and encodes as UTF-8. For example, "AT+ROLE" becomes the 9 bytes of
        /// "AT+ROLE\r\n".
        /// </summary>
        internal static byte[] GetCommandBytes(string command)
        {
            command = $"{command}\r\n";
            return Encoding.UTF8.GetBytes(command);
        }
    }

    internal class ResetRequest : Request
    {
        internal ResetRequest()
        {
            bytes = GetCommandBytes("AT+DEFAULT");
        }
    }

    internal class RebootRequest : Request
    {
        internal RebootRequest()
        {
            bytes = GetCommandBytes("AT+RESET");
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
            bytes = GetCommandBytes("AT+NAME");
        }
    }

    internal class SetNameRequest : Request
    {
        /// <summary>
        /// The name follows "AT+NAME" directly, with no "=", for example "AT+NAMEabc".
        /// SetNameResponse, however, expects the reply to echo "+NAME=abc". A null or empty name
        /// leaves bytes unset.
        /// </summary>
        internal SetNameRequest(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                bytes = GetCommandBytes($"AT+NAME{name}");
            }
        }
    }

    internal class GetAddressRequest : Request
    {
        internal GetAddressRequest()
        {
            bytes = GetCommandBytes("AT+LADDR");
        }
    }

    internal class GetBaudrateRequest : Request
    {
        internal GetBaudrateRequest()
        {
            bytes = GetCommandBytes("AT+BAUD");
        }
    }

    internal class SetBaudrateRequest : Request
    {
        /// <summary>
        /// Maps each rate to a single digit: 4, 5, 7 or 8. GetBaudrateResponse and
        /// SetBaudrateResponse decode the same digits, so all three tables must stay in step. Any
        /// other value, including NONE, returns early and leaves bytes unset.
        /// </summary>
        internal SetBaudrateRequest(Baudrate baudrate)
        {
            string command = string.Empty;
            switch (baudrate)
            {
                case Baudrate._9600:
                    command = "AT+BAUD4";
                    break;

                case Baudrate._19200:
                    command = "AT+BAUD5";
                    break;

                case Baudrate._57600:
                    command = "AT+BAUD7";
                    break;

                case Baudrate._115200:
                    command = "AT+BAUD8";
                    break;

                default:
                    return;
            }

            bytes = GetCommandBytes(command);
        }
    }

    internal class GetModeRequest : Request
    {
        internal GetModeRequest()
        {
            bytes = GetCommandBytes("AT+ROLE");
        }
    }

    internal class SetModeRequest : Request
    {
        /// <summary>
        /// SLAVE is sent as 0 and MASTER as 1. SetModeResponse builds its expected echo from
        /// (int)mode, so these digits must match the enum's numeric values. NONE leaves bytes
        /// unset.
        /// </summary>
        internal SetModeRequest(ModuleMode mode)
        {
            string command = string.Empty;
            switch (mode)
            {
                case ModuleMode.SLAVE:
                    command = "AT+ROLE0";
                    break;

                case ModuleMode.MASTER:
                    command = "AT+ROLE1";
                    break;

                default:
                    return;
            }

            bytes = GetCommandBytes(command);
        }
    }

    internal class GetAutoConnectModeRequest : Request
    {
        internal GetAutoConnectModeRequest()
        {
            bytes = GetCommandBytes("AT+AUTOCONN");
        }
    }

    internal class SetAutoConnectModeRequest : Request
    {
        internal SetAutoConnectModeRequest(bool isEnable)
        {
            // A trailing 1 enables auto-connect and 0 disables it. The auto-search request below
            // uses the same convention.
            string command = isEnable ? "AT+AUTOCONN1" : "AT+AUTOCONN0";
            bytes = GetCommandBytes(command);
        }
    }

    internal class GetAutoSearchModeRequest : Request
    {
        internal GetAutoSearchModeRequest()
        {
            bytes = GetCommandBytes("AT+AUTOINQ");
        }
    }

    internal class SetAutoSearchModeRequest : Request
    {
        internal SetAutoSearchModeRequest(bool isEnable)
        {
            string command = isEnable ? "AT+AUTOINQ1" : "AT+AUTOINQ0";
            bytes = GetCommandBytes(command);
        }
    }

    internal class ClearPairAddressRequest : Request
    {
        internal ClearPairAddressRequest()
        {
            bytes = GetCommandBytes("AT+CLEAR");
        }
    }

    internal class SetRemotePairAddressRequest : Request
    {
        /// <summary>
        /// Colons are removed and "0x" is put in front. For example, "12:34:56:78:9A:BC" becomes
        /// "AT+CONA0x123456789ABC\r\n". A null or empty address leaves bytes unset.
        /// </summary>
        internal SetRemotePairAddressRequest(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            bytes = GetCommandBytes($"AT+CONA0x{address.Replace(":", "")}");
        }
    }
}
