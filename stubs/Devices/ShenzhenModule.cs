// Stand-in for a Shenzhen BLE module's AT commands: each ends with CR LF; AT answers OK, a query +KEY=value,
// a setting +KEY=value then OK, what it does not know ERROR. AT+BAUD<n> takes effect at the next AT+RESET.
using System.Text;

namespace StandIn.Devices
{
    public sealed class ShenzhenModule : BluetoothModule
    {
        private const string Codes = "4578", Error = "ERROR\r\n";

        public ShenzhenModule() : base(115200)
        {
        }

        protected override void Take(char c, StringBuilder input, StringBuilder reply)
        {
            if (c != '\n' || input.Length == 0 || input[input.Length - 1] != '\r')
            {
                input.Append(c);
                return;
            }

            input.Length--;
            string command = Text(input);
            input.Clear();
            reply.Append(Execute(command));
        }

        private string Execute(string command)
        {
            if (command == "AT")
                return "OK\r\n";

            string[] keys = { "NAME", "LADDR", "BAUD", "ROLE", "AUTOCONN", "AUTOINQ", "CLEAR", "DEFAULT", "RESET", "CONA" };
            string key = System.Array.Find(keys, k => command.StartsWith("AT+" + k));
            if (key == null)
                return Error;
            string argument = command.Substring(3 + key.Length);
            bool query = argument.Length == 0, on = argument == "1";
            if (!query && (key == "ROLE" || key == "AUTOCONN" || key == "AUTOINQ") && !on && argument != "0")
                return Error;

            switch (key)
            {
                case "NAME":
                    if (query)
                        return Answer(key, Name, false);
                    Name = argument;
                    return Answer(key, Name, true);
                case "LADDR":
                    return query ? Answer(key, Address, false) : Error;
                case "BAUD":
                    if (query)
                        return Answer(key, Codes[System.Array.IndexOf(Rates, SavedBaud)].ToString(), false);
                    if (argument.Length != 1 || Codes.IndexOf(argument[0]) < 0)
                        return Error;
                    SavedBaud = Rates[Codes.IndexOf(argument[0])];
                    return Answer(key, argument, true);
                case "ROLE":
                    if (!query)
                        IsMaster = on;
                    return Answer(key, IsMaster ? "1" : "0", !query);
                case "AUTOCONN":
                    if (!query)
                        AutoConnect = on;
                    return Answer(key, AutoConnect ? "1" : "0", !query);
                case "AUTOINQ":
                    if (!query)
                        AutoSearch = on;
                    return Answer(key, AutoSearch ? "1" : "0", !query);
                case "CONA":
                    string address = argument.StartsWith("0x") ? ToAddress(argument.Substring(2)) : null;
                    if (address == null || argument.Length != 14)
                        return Error;
                    PairAddress = address;
                    return Answer(key, argument, true);
                case "CLEAR":
                    PairAddress = null;
                    return "+CLEAR\r\nOK\r\n";
                case "DEFAULT":
                    Reset();
                    return "+DEFAULT\r\nOK\r\n";
                default: // RESET
                    Reboot();
                    return "+RESET\r\nOK\r\n";
            }
        }

        private static string Answer(string key, string value, bool setting)
        {
            return $"+{key}={value}\r\n" + (setting ? "OK\r\n" : "");
        }
    }
}
