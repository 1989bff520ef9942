// Stand-in for a Rayson Bluetooth module's AT commands: each ends with CR; the answer echoes the command, CR LF,
// a value line if any, then OK (ERROR for what it does not know). ATL<n> and ATZ0 change the rate right after
// the answer.
using System.Text;

namespace StandIn.Devices
{
    public sealed class RaysonModule : BluetoothModule
    {
        private const string Codes = "1245";

        public RaysonModule() : base(9600)
        {
        }

        protected override void Take(char c, StringBuilder input, StringBuilder reply)
        {
            if (c == '\n')
                return;
            if (c != '\r')
            {
                input.Append(c);
                return;
            }

            string command = Text(input);
            input.Clear();
            if (command.Length == 0)
                return;

            string value = Execute(command);
            reply.Append(command).Append("\r\n");
            if (value == null)
                reply.Append("ERROR\r\n");
            else
                reply.Append(value.Length > 0 ? value + "\r\n" : "").Append("OK\r\n");
        }

        // The value line ("" for none), or null for an unknown command.
        private string Execute(string command)
        {
            switch (command)
            {
                case "AT": return "";
                case "ATZ0": Reset(); return "";
                case "ATN?": return Name;
                case "ATB?": return Hex(Address);
                case "ATL?": return Codes[System.Array.IndexOf(Rates, Baud)].ToString();
                case "ATR?": return IsMaster ? "0" : "1";
                case "ATR0": IsMaster = true; return "";
                case "ATR1": IsMaster = false; return "";
                case "ATP0": Pin = null; return "";
                case "ATO0": AutoConnect = true; return "";
                case "ATO1": AutoConnect = false; return "";
                case "ATD0": PairAddress = null; return "";
            }

            string argument = command.Length > 4 ? command.Substring(4) : null;
            if (command.StartsWith("ATN=") && argument != null)
            {
                Name = argument;
                return "";
            }
            if (command.StartsWith("ATD=") && argument != null && ToAddress(argument) != null)
            {
                PairAddress = ToAddress(argument);
                return "";
            }
            if (command.Length == 4 && command.StartsWith("ATL") && Codes.IndexOf(command[3]) >= 0)
            {
                Baud = Rates[Codes.IndexOf(command[3])];
                return "";
            }
            return null;
        }
    }
}
