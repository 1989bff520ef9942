// Stand-in for a USB serial adapter (/dev/ttyUSB<n>, COM<n+3>) with a Bluetooth module wired to its UART.
// A pseudo-terminal pair: the program opens the slave, a thread here serves the master. Run under stubs/usb-ports.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandIn.Devices
{
    public sealed class UsbPort : IDisposable
    {
        private const string DevDir = "/dev/", SysDir = "/sys/class/tty/";
        private static readonly object Sync = new object();

        private readonly int _master, _slave;
        private readonly Thread _thread;
        private volatile bool _stop;
        private volatile BluetoothModule _module;
        private readonly string _comLink, _sysEntry;

        public int Number { get; }
        public string DevicePath { get; }
        public string ComName { get; }
        public BluetoothModule Module { get { return _module; } set { _module = value; } }

        private UsbPort(int number, int master, int slave, BluetoothModule module)
        {
            Number = number;
            DevicePath = DevDir + "ttyUSB" + number;
            ComName = "COM" + (number + 3);
            _sysEntry = SysDir + "ttyUSB" + number;
            // COM<n+3> here is a symbolic link in the working directory, while on Windows a COM
            // port is a device name, not a file.
            _comLink = Path.Combine(Directory.GetCurrentDirectory(), ComName);
            _master = master;
            _slave = slave;
            _module = module;
            _thread = new Thread(Serve) { IsBackground = true, Name = "UsbPort " + DevicePath };
        }

        // Plugs an adapter (with the module on it, or nothing when null) into the first free /dev/ttyUSB<n>.
        public static UsbPort Plug(BluetoothModule module)
        {
            if (openpty(out int master, out int slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
                throw new IOException("openpty failed: " + Marshal.GetLastPInvokeError());
            UsbPort port = null;
            try
            {
                byte[] termios = new byte[256];
                tcgetattr(slave, termios);
                cfmakeraw(termios);
                tcsetattr(slave, 0, termios);
                fcntl(master, F_SETFL, fcntl(master, F_GETFL, 0) | O_NONBLOCK);
                byte[] name = new byte[128];
                ptsname_r(master, name, (IntPtr)name.Length);
                string pts = System.Text.Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

                lock (Sync)
                {
                    int n = 0;
                    while (File.Exists(DevDir + "ttyUSB" + n) || Directory.Exists(SysDir + "ttyUSB" + n))
                        n++;
                    port = new UsbPort(n, master, slave, module);
                    try
                    {
                        // The sysfs entry is only an empty directory with device/tty inside. The
                        // kernel fills a real /sys/class/tty entry with device attributes such as
                        // dev and uevent.
                        Directory.CreateDirectory(port._sysEntry + "/device/tty");
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        port = null;
                        throw new IOException("cannot make " + SysDir + "ttyUSB" + n + ": run under stubs/usb-ports", e);
                    }
                    // The kernel makes /dev/ttyUSB<n> a character device node, but here it is a
                    // symbolic link to the pseudo-terminal slave, so a tool that checks the file
                    // type sees a link.
                    File.CreateSymbolicLink(port.DevicePath, pts);
                }
                // Several runs in one directory share COM<n+3> -> /dev/ttyUSB<n>, each seeing its own /dev.
                string target = new FileInfo(port._comLink).LinkTarget;
                if (target != port.DevicePath)
                {
                    if (target != null)
                        File.Delete(port._comLink); // left by a run that did not end well
                    File.CreateSymbolicLink(port._comLink, port.DevicePath);
                }
            }
            catch
            {
                if (port != null)
                    port.Unlink();
                close(master);
                close(slave);
                throw;
            }
            port._thread.Start();
            return port;
        }

        public void Dispose()
        {
            if (_stop)
                return;
            _stop = true;
            _thread.Join();
            Unlink();
            close(_master);
            close(_slave);
        }

        private void Unlink()
        {
            if (new FileInfo(_comLink).LinkTarget == DevicePath)
                File.Delete(_comLink);
            if (new FileInfo(DevicePath).LinkTarget != null)
                File.Delete(DevicePath);
            if (Directory.Exists(_sysEntry))
                Directory.Delete(_sysEntry, true);
        }

        // The rate the program set on the port (what cfgetospeed gives for the slave's termios).
        private int Speed()
        {
            // A pseudo-terminal stores whatever speed tcsetattr sets but does not pace bytes by
            // it, unlike a real UART. Data passes at once whatever rate the program picks; only
            // the comparison with the module's Baud in Serve uses it.
            byte[] termios = new byte[256];
            if (tcgetattr(_slave, termios) != 0)
                return 0;
            uint speed = cfgetospeed(termios);
            switch (speed)
            {
                case 11: return 2400;
                case 12: return 4800;
                case 13: return 9600;
                case 14: return 19200;
                case 15: return 38400;
                case 4097: return 57600;
                case 4098: return 115200;
                case 4099: return 230400;
                default: return (int)speed;
            }
        }

        private void Serve()
        {
            byte[] buffer = new byte[4096];
            PollFd[] fds = { new PollFd { fd = _master, events = POLLIN } };
            while (!_stop)
            {
                fds[0].revents = 0;
                if (poll(fds, 1, 50) <= 0 || (fds[0].revents & POLLIN) == 0)
                    continue;
                int count = (int)read(_master, buffer, (IntPtr)buffer.Length);
                BluetoothModule module = _module;
                if (count <= 0 || module == null)
                    continue;

                byte[] reply;
                lock (module)
                {
                    if (Speed() != module.Baud)
                        continue; // another rate: the UART makes nothing of these bytes
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    try
                    {
                        reply = module.Receive(data);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(DevicePath + ": " + e);
                        continue;
                    }
                }
                if (reply != null && reply.Length > 0)
                    write(_master, reply, (IntPtr)reply.Length); // no reader with room: lost, as on a wire
            }
        }

        private const int F_GETFL = 3, F_SETFL = 4, O_NONBLOCK = 0x800;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc")] private static extern int ptsname_r(int fd, byte[] buffer, IntPtr length);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern uint cfgetospeed(byte[] termios);
        [DllImport("libc")] private static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc")] private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
    }
}
