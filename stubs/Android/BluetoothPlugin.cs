// Stand-in for the Android Bluetooth plugin (Java) that DormeTix.Unity.Engine.IO.Bluetooth creates through
// AndroidJavaObject, and for the peripherals in range, which a host adds. It answers by UnitySendMessage to the
// bridge's GameObject with BluetoothDevice or Bundle JSON. A peripheral keeps a value per characteristic (its name
// under 2A00) and echoes writes: to the UART one (the filter's tx) in OnRead, to others once notification is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.unity3d.player;
using UnityEngine;

namespace com.dormetix.unity.bluetooth
{
    public class BluetoothPlugin
    {
        public const string DEVICE_NAME = "00002a00-0000-1000-8000-00805f9b34fb";
        private static readonly List<Peripheral> _peripherals = new List<Peripheral>();

        private readonly string _receiver;
        private readonly HashSet<string> _connected = new HashSet<string>();
        private readonly HashSet<string> _notifications = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string _tx = "0000FFE1-0000-1000-8000-00805f9b34fb";
        private bool _enabled = true, _scanning;
        private int _deviceType = 2; // LE

        public BluetoothPlugin(string receiver) { _receiver = receiver; }

        // Puts a peripheral in range, in place of one with the same address.
        public static void AddPeripheral(string name, string address)
        {
            _peripherals.RemoveAll(p => p.device.address == address);
            Peripheral p = new Peripheral { device = new Device { name = name, address = address } };
            p.values[DEVICE_NAME] = Encoding.UTF8.GetBytes(name);
            _peripherals.Add(p);
        }

        public bool enable() { _enabled = true; return true; }
        public bool disable() { stopScan(); disconnectAll(); _enabled = false; return true; }
        public bool isEnabled() { return _enabled; }
        public void addFilterUuid(string json) { _tx = JsonUtility.FromJson<Filter>(json)?._tx ?? _tx; }
        public void setDeviceType(int type) { _deviceType = type; }
        public int getDeviceType() { return _deviceType; }
        public bool isScanning() { return _scanning; }
        public bool isConnected(string address) { return Connected(address) != null; }

        public bool startScan()
        {
            if (!_enabled)
                return false;
            _scanning = true;
            Send("OnScanStarted", "");
            foreach (Peripheral p in _peripherals)
                Send("OnDiscover", JsonUtility.ToJson(p.device));
            return true;
        }

        public bool stopScan()
        {
            if (!_scanning)
                return false;
            _scanning = false;
            Send("OnScanStopped", "");
            return true;
        }

        // An address out of range fails later with OnError, as a GATT connection does.
        public bool connect(string address)
        {
            if (!_enabled)
                return false;
            Peripheral p = _peripherals.FirstOrDefault(x => x.device.address == address);
            if (p == null)
                Send("OnError", Json(new Device { name = "UNKNOWN", address = address }, "connection failed", "utf-8"));
            else if (_connected.Add(address))
            {
                Send("OnConnected", JsonUtility.ToJson(p.device));
                Send("OnReady", JsonUtility.ToJson(p.device));
            }
            return true;
        }

        public bool disconnect(string address)
        {
            Peripheral p = Connected(address);
            if (p == null)
                return false;
            _connected.Remove(address);
            _notifications.RemoveWhere(key => key.StartsWith(address + "/"));
            Send("OnDisconnected", JsonUtility.ToJson(p.device));
            return true;
        }

        public void disconnectAll()
        {
            foreach (string address in _connected.ToList())
                disconnect(address);
        }

        public bool write(string address, byte[] data) { return write(address, _tx, data); }

        public bool write(string address, string uuid, byte[] data)
        {
            Peripheral p = Connected(address);
            if (p == null || uuid == null || data == null)
                return false;
            p.values[uuid] = data;
            if (string.Equals(uuid, _tx, StringComparison.OrdinalIgnoreCase)
                || _notifications.Contains(address + "/" + uuid) || _notifications.Contains(address + "/*"))
                Send("OnRead", Json(p.device, Convert.ToBase64String(data), "Base64"));
            return true;
        }

        // As Android's characteristic setValue(value, formatType, offset): little-endian, size in the format's low bits.
        public bool write(string address, string uuid, int value, int format, int offset)
        {
            byte[] data = new byte[offset + (format & 15)];
            for (int i = offset; i < data.Length; i++)
                data[i] = (byte)(value >> 8 * (i - offset));
            return write(address, uuid, data);
        }

        public bool readInformation(string address, string uuid)
        {
            Peripheral p = Connected(address);
            if (p == null)
                return false;
            if (p.values.TryGetValue(uuid ?? "", out byte[] value))
                Send("OnReadInformation", Json(p.device, Encoding.UTF8.GetString(value), "utf-8"));
            else
                Send("OnError", Json(p.device, "no characteristic " + uuid, "utf-8"));
            return true;
        }

        public bool setNotification(string address) { return setNotification(address, "*"); }

        public bool setNotification(string address, string uuid)
        {
            if (Connected(address) == null)
                return false;
            _notifications.Add(address + "/" + uuid);
            return true;
        }

        private Peripheral Connected(string address)
        {
            return _connected.Contains(address) ? _peripherals.FirstOrDefault(p => p.device.address == address) : null;
        }

        private void Send(string method, string message)
        {
            UnityPlayer.UnitySendMessage(_receiver, method, message);
        }

        private static string Json(Device device, string value, string format)
        {
            return JsonUtility.ToJson(new Bundle { device = device, message = new Message { value = value, format = format } });
        }

        private sealed class Peripheral
        {
            public Device device;
            public readonly Dictionary<string, byte[]> values = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        }

        [Serializable] private sealed class Device { public string name, address; }
        [Serializable] private sealed class Message { public string value, format; }
        [Serializable] private sealed class Bundle { public Device device; public Message message; }
        [Serializable] private sealed class Filter { public string _tx; }
    }
}
