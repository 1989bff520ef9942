/*
 * Manages several desktop serial ports through static methods and static UnityEvents, using one
 * persistent MonoBehaviour instance to run coroutines. StartScan runs a coroutine that polls
 * SerialPort.GetPortNames for up to ten seconds and reports each new name. Connect builds or
 * reuses a SerialPort with GetPort, opens it and records it by name in _connectedPorts. Reading is
 * a separate step: StartReceiver runs a per-port coroutine that repeatedly polls the port and
 * raises onRead with whatever bytes are waiting. Disconnect closes the port, stops its receiver
 * and drops it from the table, and the instance's OnDestroy disconnects everything.
 */
using DormeTix.CSharp.System;
using DormeTix.CSharp.System.Collections.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using UnityEngine;
using UnityEngine.Events;

namespace DormeTix.Unity.Engine.IO
{
    public class UsbSerial : MonoBehaviour
    {
        public const int BAUDRATE_115200 = 115200;
        public const int BAUDRATE_57600 = 57600;
        public const int BAUDRATE_9600 = 9600;
        private const bool _debugMode = true;

        /// <summary>
        /// Names reported by the current scan; cleared by StartScan.
        /// </summary>
        private static List<string> _discoveredPorts { get; }
            = new List<string>();
        public static UnityEvent onScanStarted { get; }
            = new UnityEvent();
        public static UnityEvent onScanStopped { get; }
            = new UnityEvent();
        public static UnityEvent<string> onDiscover { get; }
            = new UnityEvent<string>();
        public static UnityEvent<SerialPort, bool> onConnect { get; }
            = new UnityEvent<SerialPort, bool>();
        public static UnityEvent<SerialPort> onConnected { get; }
            = new UnityEvent<SerialPort>();
        public static UnityEvent<SerialPort, bool> onDisconnect { get; }
            = new UnityEvent<SerialPort, bool>();
        public static UnityEvent<SerialPort> onDisconnected { get; }
            = new UnityEvent<SerialPort>();
        public static UnityEvent<SerialPort> onReady { get; }
            = new UnityEvent<SerialPort>();
        public static UnityEvent<SerialPort, byte[]> onRead { get; }
            = new UnityEvent<SerialPort, byte[]>();
        public static UnityEvent<SerialPort, string> onError { get; }
            = new UnityEvent<SerialPort, string>();
        public static UsbSerial _instance;

        /// <summary>
        /// Open ports keyed by PortName; Connect adds and Disconnect removes, so one name maps to
        /// at most one port.
        /// </summary>
        private static Dictionary<string, SerialPort> _connectedPorts { get; } 
            = new Dictionary<string, SerialPort>();
        /// <summary>
        /// Receiver coroutine per port, kept so StopReceiver can stop the right one.
        /// </summary>
        private static Dictionary<SerialPort, IEnumerator> _receiver { get; } 
            = new Dictionary<SerialPort, IEnumerator>();
        /// <summary>
        /// The running scan coroutine, or null after StopScan.
        /// </summary>
        private static IEnumerator _scanner;
        /// <summary>
        /// Set by OnScanStarted and cleared by OnScanStopped; Discover loops only while it is true.
        /// </summary>
        private static bool _isScanning = false;

        private void Awake()
        {
            if (_instance)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(this);
        }

        private void OnDestroy()
        {
            // Only the registered instance tears down; a duplicate destroyed in Awake leaves the
            // shared state alone.
            if (_instance == null || !_instance.Equals(this)) return;

            onScanStarted?.RemoveAllListeners();
            onScanStopped?.RemoveAllListeners();
            onDiscover?.RemoveAllListeners();
            onConnect?.RemoveAllListeners();
            onConnected?.RemoveAllListeners();
            onDisconnect?.RemoveAllListeners();
            onDisconnected?.RemoveAllListeners();
            onReady?.RemoveAllListeners();
            onRead?.RemoveAllListeners();
            onError?.RemoveAllListeners();

            // Runs before _instance is cleared because Disconnect returns false without an
            // instance; subscribers have already been removed, so none hear these disconnects.
            DisconnectAll();

            _instance = null;
        }

        /// <summary>
        /// 스캔된 COM 포트를 반환
        /// </summary>
        public static ICollection<string> GetDiscoveredPorts()
        {
            return _discoveredPorts;
        }

        private IEnumerator Discover()
        {
            // Scans for at most 10 seconds of game time, or until _isScanning goes false.
            float startTime = Time.time;
            while (_isScanning && Time.time - startTime < 10)
            {
                string[] newPortNames = SerialPort.GetPortNames();
                if (newPortNames.IsNullOrEmpty())
                {
                    // With no ports at all, waits half a second before asking again.
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    foreach (string name in newPortNames)
                    {
                        // Skips COM1 and COM2, names already reported and ports already connected,
                        // so each name is reported once per scan.
                        if (name.Equals("COM1") || name.Equals("COM2")) continue;
                        if (_discoveredPorts.Contains(name)) continue;
                        if (_connectedPorts.ContainsKey(name)) continue;

                        OnDiscover(name);
                        // Yields a frame after each new name, so onDiscover calls are spread over
                        // frames.
                        yield return null;
                    }
                    yield return null;
                }
            }

            // Reached only when the loop ends by itself; StopScan stops the coroutine and raises
            // the stopped event on its own.
            OnScanStopped();
        }

        /// <summary>
        /// 스캔 시작
        /// </summary>
        public static bool StartScan()
        {
            if (!_instance)
                return false;

            // A scan already running is stopped and restarted from an empty list.
            if (_scanner != null)
                _instance.StopCoroutine(_scanner);

            _discoveredPorts.Clear();
            _scanner = _instance.Discover();

            // Must run before StartCoroutine: it sets _isScanning, and the coroutine's first step
            // runs at once and would leave its loop if the flag were still false.
            _instance.OnScanStarted();
            _instance.StartCoroutine(_scanner);
            return true;
        }

        /// <summary>
        /// 스캔 중지
        /// </summary>
        public static bool StopScan()
        {
            if (!_instance)
                return false;

            if(_scanner != null)
                _instance.StopCoroutine(_scanner);
            _scanner = null;

            _instance.OnScanStopped();
            return true;
        }

        /// <summary>
        /// 스캔 중인지 확인
        /// </summary>
        public static bool IsScanning()
        {
            return _instance && _isScanning;
        }

        /// <summary>
        /// 시리얼 포트를 반환한다.
        /// </summary>
        public static SerialPort GetPort(string name, int baudRate = BAUDRATE_115200)
        {
            // COM3 보다 낮으면 System.COM1, System.COM2 등.. NULL
            if (string.IsNullOrEmpty(name))
                return null;

            // A port already connected under this name is returned as is, with baudRate ignored;
            // otherwise a new unopened port with 1 ms timeouts is built below.
            if (_connectedPorts != null)
                if (_connectedPorts.ContainsKey(name))
                    return _connectedPorts[name];

            SerialPort port = null;
            try
            {
                // Only names of the form COM followed by a number of 3 or more pass: "COM5" parses
                // to 5 and gets a port, "COM2" gives null, and a name without COM gives null.
                if (!name.Contains("COM"))
                    return null;

                int portNumber = 0;
                try
                {
                    if (!int.TryParse(name.Replace("COM", ""), out portNumber))
                        return null;
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace);
                    return null;
                }

                if (portNumber < 3)
                    return null;

                port = new SerialPort(name, baudRate, Parity.None, 8, StopBits.One)
                {
                    Handshake = Handshake.None,
                    DtrEnable = true,
                    RtsEnable = true,
                    ReadTimeout = 1,
                    WriteTimeout = 1
                };
            }
            catch
            {
                port = null;
            }
            return port;
        }

        /// <summary>
        /// 지정된 포트에 연결한다.
        /// </summary>
        public static bool Connect(string portName, int baudrate = BAUDRATE_115200)
        {
            if (string.IsNullOrEmpty(portName))
                return false;

            // Already-connected names are refused here, so GetPort's reuse of a connected port is
            // never reached from this call.
            if (_connectedPorts.ContainsKey(portName))
                return false;

            return Connect(GetPort(portName, baudrate));
        }

        /// <summary>
        /// 지정된 포트에 연결한다.
        /// </summary>
        public static bool Connect(SerialPort port)
        {
            // onConnect is raised only on failure below; a successful connect is reported through
            // onConnected.
            if (!_instance || port == null || IsConnected(port))
                return false;

            if (_connectedPorts.ContainsKey(port.PortName))
                return false;

            try
            {
                // Opening does not start reading; no onReady or onRead fires until StartReceiver
                // is called for this port.
                port.Open();

                _connectedPorts.Add(port.PortName, port);

                _instance.OnConnected(port);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
                onConnect?.Invoke(port, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 포트가 연결되었는지 확인한다.
        /// </summary>
        public static bool IsConnected(string portName)
        {
            // True only for a name in the table whose port is still open.
            return !string.IsNullOrEmpty(portName) && _connectedPorts.ContainsKey(portName) && IsConnected(_connectedPorts[portName]);
        }

        /// <summary>
        /// 포트가 연결되었는지 확인한다.
        /// </summary>
        public static bool IsConnected(SerialPort port)
        {
            return _instance && port != null && port.IsOpen;
        }

        /// <summary>
        /// 지정된 포트를 분리한다.
        /// </summary>
        public static bool Disconnect(string portName)
        {
            return !string.IsNullOrEmpty(portName) && _connectedPorts.ContainsKey(portName) && Disconnect(_connectedPorts[portName]);
        }

        /// <summary>
        /// 지정된 포트를 분리한다.
        /// </summary>
        public static bool Disconnect(SerialPort port)
        {
            if (!_instance || port == null)
                return false;

            // The entry is removed first, and only if it is this same object, so a port closed
            // elsewhere is still dropped from the table even though the call returns false.
            if (_connectedPorts.ContainsKey(port.PortName) && _connectedPorts[port.PortName] == port)
                _connectedPorts.Remove(port.PortName);

            if (!IsConnected(port))
                return false;

            try
            {
                // OnDisconnected also stops this port's receiver coroutine.
                port.Close();
                _instance.OnDisconnected(port);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
                onDisconnect?.Invoke(port, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 연결된 모든 포트를 분리한다.
        /// </summary>
        public static void DisconnectAll()
        {
            if (!_instance || _connectedPorts.IsNullOrEmpty())
                return;

            // Iterates a copy because each Disconnect removes its entry from _connectedPorts,
            // which would break enumeration of the dictionary itself.
            foreach (SerialPort port in new List<SerialPort>(_connectedPorts.Values))
                Disconnect(port);
        }

        /// <summary>
        /// 지정 포트(portName)로 데이터를 쓴다.
        /// </summary>
        public static bool Write(string portName, byte[] datas)
        {
            return IsConnected(portName) && Write(_connectedPorts[portName], datas);
        }

        /// <summary>
        /// 지정 포트(port)로 데이터를 쓴다.
        /// </summary>
        public static bool Write(SerialPort port, byte[] datas)
        {
            // Returns true once Write has been called; exceptions from the port are not caught
            // here.
            if (!_instance || !IsConnected(port) || datas.IsNullOrEmpty())
                return false;

            port.Write(datas, 0, datas.Length);
            return true;
        }

        private IEnumerator Receiver(SerialPort port)
        {
            if (port == null || !port.IsOpen)
            {
                OnError(port, "port is not open");
                yield break;
            }

            // Waits 0.3 seconds before announcing the port ready and starting to poll.
            yield return new WaitForSeconds(0.3f);
            OnReady(port);

            while (port.IsOpen)
            {
                yield return new WaitForSeconds(float.MinValue);
                try
                {
                    // Reads exactly the bytes already buffered, so each onRead carries one
                    // non-empty batch.
                    if (port.BytesToRead != 0)
                    {
                        byte[] bytes = new byte[port.BytesToRead];
                        port.Read(bytes, 0, bytes.Length);
                        OnRead(port, bytes);
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError(e.StackTrace);
                    // An I/O error ends the loop; if the port is still open, it is reported and
                    // disconnected below.
                    break;
                }
            }

            // The loop ends either because the port closed, which needs nothing more, or after an
            // I/O error with the port still open.
            if (port.IsOpen)
            {
                OnError(port, "read failed");
                Disconnect(port);
            }
        }

        public static void StartReceiver(SerialPort port)
        {
            // Any earlier receiver for this port is stopped first, so a port has at most one.
            StopReceiver(port);
            IEnumerator receiver = _instance.Receiver(port);
            _instance.StartCoroutine(receiver);
            _receiver.Add(port, receiver);
        }

        public static void StopReceiver(SerialPort port)
        {
            if (_receiver.ContainsKey(port))
            {
                IEnumerator receiver = _receiver[port];
                _receiver.Remove(port);
                _instance.StopCoroutine(receiver);
            }
        }

        void OnScanStarted()
        {
            _isScanning = true;
            onScanStarted?.Invoke();
        }
        void OnScanStopped()
        {
            _isScanning = false;
            onScanStopped?.Invoke();
        }
        void OnDiscover(string port)
        {
            if (!_discoveredPorts.Contains(port))
            {
                _discoveredPorts.Add(port);
                onDiscover?.Invoke(port);
            }
        }
        void OnConnected(SerialPort port)
        {
            onConnected?.Invoke(port);
        }
        void OnReady(SerialPort port)
        {
            onReady?.Invoke(port);
        }
        void OnDisconnected(SerialPort port)
        {
            // Stopping the receiver here also ends a receiver that called Disconnect itself after
            // a read failure.
            StopReceiver(port);
            onDisconnected?.Invoke(port);
        }
        void OnRead(SerialPort port, byte[] bytes)
        {
            if (!bytes.IsNullOrEmpty())
                onRead?.Invoke(port, bytes);
        }

        void OnError(SerialPort port, string message)
        {
            JLog.Debug(this, true, "OnError: ", message);
            // Empty messages are logged but not raised.
            if (!string.IsNullOrEmpty(message))
                onError?.Invoke(port, message);
        }
    }
}
