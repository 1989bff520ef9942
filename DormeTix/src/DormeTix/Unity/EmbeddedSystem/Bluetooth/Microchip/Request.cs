// What this controller relies on (the module's command mode, RN487x style):
//   $$$               enters command mode (sent without CR); the module answers "CMD> "
//   then each command ends with CR and is answered by "AOK", "Err" or a value, then the prompt "CMD> "
//   GN / SN,<name>    name
//   D                 dump; one of its lines is BTA=<12 hex digits>, the module's address
//   GB / SB,<hex>     baud rate: 03 115200, 04 57600, 07 19200, 09 9600; a new rate is taken at the next reboot
//   SF,1              factory reset (the module reboots at 115200); answers "Rebooting"
//   R,1               reboot (leaves command mode); answers "Rebooting"
//   C,0,<12 hex>      connect as master to that public address and keep it as the peer to reconnect to
//   U,Z               forget every bonded peer: the module is a slave again and reconnects to nobody
using System.Text;
using DormeTix.Unity.EmbeddedSystem.IO;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Microchip
{
    internal class Request : DormeTix.Unity.EmbeddedSystem.IO.Request
    {
        internal static byte[] GetCommandBytes(string command)
        {
            command = $"{command}\r";
            return Encoding.UTF8.GetBytes(command);
        }

        internal static string GetBaudrateCode(Baudrate baudrate)
        {
            switch (baudrate)
            {
                case Baudrate._115200: return "03";
                case Baudrate._57600: return "04";
                case Baudrate._19200: return "07";
                case Baudrate._9600: return "09";
                default: return null;
            }
        }
    }

    internal class EnterCommandModeRequest : Request
    {
        internal EnterCommandModeRequest()
        {
            bytes = Encoding.UTF8.GetBytes("$$$");
        }
    }

    internal class ResetRequest : Request
    {
        internal ResetRequest()
        {
            bytes = GetCommandBytes("SF,1");
        }
    }

    internal class RebootRequest : Request
    {
        internal RebootRequest()
        {
            bytes = GetCommandBytes("R,1");
        }
    }

    internal class GetNameRequest : Request
    {
        internal GetNameRequest()
        {
            bytes = GetCommandBytes("GN");
        }
    }

    internal class SetNameRequest : Request
    {
        internal SetNameRequest(string name)
        {
            if (string.IsNullOrEmpty(name)) { return; }

            bytes = GetCommandBytes($"SN,{name}");
        }
    }

    internal class GetAddressRequest : Request
    {
        internal GetAddressRequest()
        {
            bytes = GetCommandBytes("D");
        }
    }

    internal class GetBaudrateRequest : Request
    {
        internal GetBaudrateRequest()
        {
            bytes = GetCommandBytes("GB");
        }
    }

    internal class SetBaudrateRequest : Request
    {
        internal SetBaudrateRequest(Baudrate baudrate)
        {
            string code = GetBaudrateCode(baudrate);
            if (code == null) { return; }

            bytes = GetCommandBytes($"SB,{code}");
        }
    }

    internal class SetPairAddressRequest : Request
    {
        internal SetPairAddressRequest(string address)
        {
            if (string.IsNullOrEmpty(address)) { return; }

            bytes = GetCommandBytes($"C,0,{address.Replace(":", "")}");
        }
    }

    internal class ClearPairAddressRequest : Request
    {
        internal ClearPairAddressRequest()
        {
            bytes = GetCommandBytes("U,Z");
        }
    }
}
