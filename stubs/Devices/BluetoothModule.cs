// Stand-in for a Bluetooth serial module on a USB serial adapter's UART: what the three module types share (the
// settings a module keeps, its factory defaults, its UART input). A command left half-sent is dropped after a
// pause, as a module's line timeout would, so stray bytes from other types' probes never spoil the next command.
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace StandIn.Devices
{
    public abstract class BluetoothModule
    {
        private const int LineTimeout = 150; // ms
        private static int _count;

        // The rates every type knows, in the order of each type's rate codes.
        protected static readonly int[] Rates = { 9600, 19200, 57600, 115200 };

        private readonly StringBuilder _input = new StringBuilder();
        private DateTime _lastInput = DateTime.MinValue;
        private int _baud, _savedBaud;

        protected BluetoothModule(int defaultBaud)
        {
            int n = Interlocked.Increment(ref _count);
            Address = $"02:00:00:{n >> 16 & 255:X2}:{n >> 8 & 255:X2}:{n & 255:X2}";
            DefaultBaud = defaultBaud;
            Reset();
        }

        // "rayson", "shenzhen" or "microchip".
        public static BluetoothModule Create(string type)
        {
            switch (type == null ? null : type.ToLowerInvariant())
            {
                case "rayson": return new RaysonModule();
                case "shenzhen": return new ShenzhenModule();
                case "microchip": return new MicrochipModule();
                default: throw new ArgumentException("no such module type: " + type, nameof(type));
            }
        }

        public string Name { get; set; }
        public string Address { get; }
        // The rate its UART runs at (9600, 19200, 57600 or 115200); setting it here sets the stored rate too.
        public int Baud
        {
            get { return _baud; }
            set { _baud = _savedBaud = Known(value); }
        }
        public string Pin { get; set; } // null: PIN off
        public bool IsMaster { get; set; }
        public string PairAddress { get; set; } // "AA:BB:CC:DD:EE:FF" or null
        public bool AutoConnect { get; set; }
        public bool AutoSearch { get; set; }
        public int DefaultBaud { get; }

        // The rate stored for the next boot (a module that changes rate on reboot).
        protected int SavedBaud { get { return _savedBaud; } set { _savedBaud = Known(value); } }

        // Back to the factory defaults.
        public virtual void Reset()
        {
            Name = "ROBO";
            Pin = "1234";
            Baud = DefaultBaud;
            IsMaster = false;
            PairAddress = null;
            AutoConnect = false;
            AutoSearch = false;
        }

        protected virtual void Reboot()
        {
            _baud = _savedBaud;
        }

        // Bytes heard on the UART at its rate; returns what the module sends back.
        public byte[] Receive(byte[] data)
        {
            DateTime now = DateTime.UtcNow;
            if ((now - _lastInput).TotalMilliseconds > LineTimeout)
                _input.Clear();
            _lastInput = now;

            StringBuilder reply = new StringBuilder();
            foreach (byte b in data)
                Take((char)b, _input, reply);
            return Encoding.UTF8.GetBytes(reply.ToString());
        }

        // One byte (as a Latin-1 char) into the line buffer; a finished command appends its answer to reply.
        protected abstract void Take(char c, StringBuilder input, StringBuilder reply);

        private static int Known(int rate)
        {
            if (Array.IndexOf(Rates, rate) < 0)
                throw new ArgumentOutOfRangeException(nameof(rate), rate, "not a module rate");
            return rate;
        }

        // The buffered bytes as UTF-8 text.
        protected static string Text(StringBuilder input)
        {
            return Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(input.ToString()));
        }

        // 12 hex digits (colons or dashes allowed) as "AA:BB:CC:DD:EE:FF"; null if it is not an address.
        protected static string ToAddress(string hex)
        {
            hex = hex.Replace(":", "").Replace("-", "");
            if (hex.Length != 12 || !ulong.TryParse(hex, NumberStyles.AllowHexSpecifier, null, out _))
                return null;
            StringBuilder address = new StringBuilder();
            for (int i = 0; i < 12; i += 2)
                address.Append(i == 0 ? "" : ":").Append(hex.Substring(i, 2).ToUpperInvariant());
            return address.ToString();
        }

        protected static string Hex(string address)
        {
            return address.Replace(":", "");
        }
    }
}
