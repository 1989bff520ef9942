// Stand-in for a Microchip BLE module's command mode (RN487x style): $$$ enters it (answer "CMD> "), then commands
// end with CR and answer AOK or Err, or a value, followed by the prompt; outside it the module ignores bytes.
// GN, SN,<name>, GB, SB,<03|04|07|09> (taken at reboot), D (a dump with BTA=<address>), SF,1 (factory reset and
// reboot), R,1 (reboot), C,0,<address> (connect to that public address as master and keep it as the peer to
// reconnect to), U,Z (forget every bonded peer: slave again, no reconnect). Reboots leave command mode.
using System.Globalization;
using System.Text;

namespace StandIn.Devices
{
    public sealed class MicrochipModule : BluetoothModule
    {
        private const string Prompt = "CMD> ", Ok = "AOK\r\n" + Prompt, Error = "Err\r\n" + Prompt, Rebooting = "Rebooting\r\n";
        private static readonly int[] Codes = { 9, 7, 4, 3 };

        private bool _commandMode;

        public MicrochipModule() : base(115200)
        {
        }

        public override void Reset()
        {
            base.Reset();
            _commandMode = false;
        }

        protected override void Reboot()
        {
            base.Reboot();
            _commandMode = false;
        }

        protected override void Take(char c, StringBuilder input, StringBuilder reply)
        {
            if (_commandMode && c == '\r')
            {
                string command = Text(input);
                input.Clear();
                reply.Append(Execute(command));
                return;
            }
            if (!_commandMode && c != '$')
            {
                input.Clear();
                return;
            }
            if (c == '\n')
                return;

            input.Append(c);
            if (input.ToString() == "$$$")
            {
                input.Clear();
                _commandMode = true;
                reply.Append(Prompt);
            }
        }

        private string Execute(string command)
        {
            switch (command)
            {
                case "GN": return Name + "\r\n" + Prompt;
                case "GB": return Codes[System.Array.IndexOf(Rates, SavedBaud)].ToString("X2") + "\r\n" + Prompt;
                case "D": return $"BTA={Hex(Address)}\r\nName={Name}\r\nConnected=no\r\n" + Prompt;
                case "SF,1": Reset(); return Rebooting;
                case "R,1": Reboot(); return Rebooting;
                case "U,Z":
                    IsMaster = false;
                    PairAddress = null;
                    AutoConnect = false;
                    return Ok;
            }

            if (command.StartsWith("SN,") && command.Length > 3)
            {
                Name = command.Substring(3);
                return Ok;
            }
            if (command.StartsWith("SB,") && int.TryParse(command.Substring(3), NumberStyles.AllowHexSpecifier, null, out int code)
                && System.Array.IndexOf(Codes, code) >= 0)
            {
                SavedBaud = Rates[System.Array.IndexOf(Codes, code)];
                return Ok;
            }
            if (command.StartsWith("C,0,") && ToAddress(command.Substring(4)) != null)
            {
                IsMaster = true;
                PairAddress = ToAddress(command.Substring(4));
                AutoConnect = true;
                return Ok;
            }
            return Error;
        }
    }
}
