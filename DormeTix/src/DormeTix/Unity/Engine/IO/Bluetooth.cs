/*
 * Exposes an Android Bluetooth plugin to Unity through static methods and static UnityEvents, with
 * one MonoBehaviour instance kept across scenes. Awake creates the plugin object, and most public
 * calls forward to it by method name once an instance exists, returning false, Unknown or nothing
 * otherwise. Results come back two ways: Connect and Disconnect invoke onConnect or onDisconnect
 * at once with the plugin's return value. Separately, the private On* handlers turn JSON strings
 * into BluetoothDevice or Bundle objects and raise the matching events. Devices reported through
 * OnDiscover are cached by address until the next scan and give later connect events a known name.
 */
using DormeTix.CSharp.System;
using DormeTix.CSharp.System.Collections;
using DormeTix.CSharp.System.Collections.Generic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DormeTix.Unity.Engine.IO
{
    /// <summary>
    /// Unity Bluetooth
    /// </summary>
    public class Bluetooth : MonoBehaviour
    {
        /// <summary>
        /// Shape of the JSON read by OnRead, OnReadInformation and OnError: the device involved and
        /// its message.
        /// </summary>
        [Serializable]
        public class Bundle
        {
            public BluetoothDevice device;
            public Message message;
        }

        /// <summary>
        /// Text payload plus the name of the encoding used to turn it back into bytes.
        /// </summary>
        [Serializable]
        public class Message
        {
            public string value;
            /// <summary>
            /// 지정된 format에 따라 디코딩 된 value를 반환한다.
            /// </summary>
            public byte[] GetValueToByteArray()
            {
                // Returns null for an empty value or an unrecognised format.
                return DecodeToByteArray(this.value, this.format);
            }

            /// <summary>
            /// message를 지정된 format에 따라 디코딩 된 byte배열로 반환한다.
            /// </summary>
            private byte[] DecodeToByteArray(string value, string format)
            {
                if (string.IsNullOrEmpty(value)) return null;

                // Matching is exact and case-sensitive: "base64" or "UTF-8" fall through to null,
                // and text that is not valid Base64 makes Convert.FromBase64String throw a
                // FormatException.
                switch (format)
                {
                    case "Base64":
                        return Convert.FromBase64String(value);
                    case "utf-8":
                        return System.Text.Encoding.UTF8.GetBytes(value);
                }
                return null;
            }

            // decoding format (ex. 'Base64' or 'utf-8')
            public string format = "utf-8";
        }

        /// <summary>
        /// Passed to and read from the plugin as its int value; an int the plugin returns outside
        /// these four is kept as that number after the cast.
        /// </summary>
        public enum Type
        {
            Unknown = 0,
            Classic = 1,
            LE = 2,
            Dual = 3
        }

        /// <summary>
        /// Keyed by address; filled by OnDiscover and emptied by StartScan.
        /// </summary>
        private static Dictionary<string, BluetoothDevice> _discoveredDevices { get; }
            = new Dictionary<string, BluetoothDevice>();
        public static UnityEvent onScanStarted { get; }
            = new UnityEvent();
        public static UnityEvent onScanStopped { get; }
            = new UnityEvent();
        public static UnityEvent<BluetoothDevice> onDiscover { get; }
            = new UnityEvent<BluetoothDevice>();
        public static UnityEvent<BluetoothDevice> checkedResult { get; }
            = new UnityEvent<BluetoothDevice>();
        public static UnityEvent<BluetoothDevice, bool> onConnect { get; }
            = new UnityEvent<BluetoothDevice, bool>();
        public static UnityEvent<BluetoothDevice> onConnected { get; }
            = new UnityEvent<BluetoothDevice>();
        public static UnityEvent<BluetoothDevice, bool> onDisconnect { get; }
            = new UnityEvent<BluetoothDevice, bool>();
        public static UnityEvent<BluetoothDevice> onDisconnected { get; }
            = new UnityEvent<BluetoothDevice>();
        public static UnityEvent<BluetoothDevice> onReady { get; }
            = new UnityEvent<BluetoothDevice>();
        public static UnityEvent<BluetoothDevice, byte[]> onRead { get; }
            = new UnityEvent<BluetoothDevice, byte[]>();
        public static UnityEvent<BluetoothDevice, string> onReadInformation { get; }
            = new UnityEvent<BluetoothDevice, string>();
        public static UnityEvent<BluetoothDevice, string> onError { get; }
            = new UnityEvent<BluetoothDevice, string>();
        private static Bluetooth _instance;
        /// <summary>
        /// Shared by all calls; created only by the first instance's Awake.
        /// </summary>
        private static AndroidJavaObject _plugin;

        /// <summary>
        /// Set in the inspector; each entry is sent to the plugin in Start, after Awake has created
        /// the plugin.
        /// </summary>
        [SerializeField] private UuidBundle[] _filterUuids;

        private void Awake()
        {
            // A second Bluetooth object destroys itself, so only the first keeps _instance and the
            // plugin.
            if (_instance)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            // The game object's name is passed to the plugin; the private On* handlers below take
            // JSON strings and are never called from this class.
            _plugin = new AndroidJavaObject("com.dormetix.unity.bluetooth.BluetoothPlugin", gameObject.name);
            DontDestroyOnLoad(this);
        }

        private void Start()
        {
            foreach (var bundle in _filterUuids)
                AddFilterUuid(bundle);
        }

        private void OnDestroy()
        {
            // Only the registered instance tears down, so destroying a duplicate leaves the shared
            // events and connections intact.
            if (_instance == null || !_instance.Equals(this)) return;
            onScanStarted?.RemoveAllListeners();
            onScanStopped?.RemoveAllListeners();
            onDiscover?.RemoveAllListeners();
            checkedResult?.RemoveAllListeners();
            onConnect?.RemoveAllListeners();
            onConnected?.RemoveAllListeners();
            onDisconnect?.RemoveAllListeners();
            onDisconnected?.RemoveAllListeners();
            onReady?.RemoveAllListeners();
            onRead?.RemoveAllListeners();
            onReadInformation?.RemoveAllListeners();
            onError?.RemoveAllListeners();
            // Listeners are already removed, so no subscriber hears about these disconnects;
            // _instance is still set here, which DisconnectAll needs to reach the plugin.
            DisconnectAll();
            _instance = null;
        }

        /// <summary>
        /// 블루투스를 활성화한다.
        /// </summary>
        public static bool Enable()
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("enable");
        }

        /// <summary>
        /// 블루투스를 비활성화한다.
        /// </summary>
        public static bool Disable()
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("disable");
        }

        /// <summary>
        /// 블루투스가 활성화인지 체크한다.
        /// </summary>
        public static bool IsEnabled()
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("isEnabled");
        }

        /// <summary>
        /// 스캔된 디바이스들을 반환한다.
        /// </summary>
        public static ICollection<BluetoothDevice> GetDiscoveredDevices()
        {
            // This is the dictionary's live value view, so it changes with later discoveries and
            // empties on the next StartScan.
            return _discoveredDevices.Values;
        }

        /// <summary>
        /// Filters the cache by name, ignoring case: with isEquals false, "hc" matches "HC-05";
        /// with isEquals true, only a name of "hc" does.
        /// </summary>
        public static ICollection<BluetoothDevice> GetDiscoveredDevicesByName(string name, bool isEquals = false)
        {
            // An empty name, or no cached devices, returns the whole cache rather than an empty
            // list.
            if (string.IsNullOrEmpty(name) || _discoveredDevices.Values.IsNullOrEmpty())
                return _discoveredDevices.Values;

            List<BluetoothDevice> matched = new List<BluetoothDevice>();

            foreach (BluetoothDevice device in _discoveredDevices.Values)
            {
                if (isEquals && device.name.ToLower().Equals(name.ToLower()))
                    matched.Add(device);
                else if (!isEquals && device.name.ToLower().Contains(name.ToLower()))
                    matched.Add(device);
            }

            return matched;
        }

        /// <summary>
        /// UUID 등록
        /// </summary>
        public static void AddFilterUuid(UuidBundle bundle)
        {
            if (!_instance)
                return;

            _plugin.Call("addFilterUuid", JsonUtility.ToJson(bundle));
        }

        /// <summary>
        /// Bluetooth 유형 설정
        /// (TYPE.CLASSIC, TYPE.LE)
        /// </summary>
        public static void SetDeviceType(Type type)
        {
            if (!_instance)
                return;

            _plugin.Call("setDeviceType", (int)type);
        }

        /// <summary>
        /// Bluetooth 유형 확인
        /// </summary>
        public static Type GetDeviceType()
        {
            if (!_instance)
                return Type.Unknown;

            return (Type)_plugin.Call<int>("getDeviceType");
        }

        /// <summary>
        /// 스캔 시작
        /// </summary>
        public static bool StartScan()
        {
            if (!_instance)
                return false;

            // The cache is cleared even if the plugin then fails to start scanning.
            _discoveredDevices.Clear();
            return _plugin.Call<bool>("startScan");
        }

        /// <summary>
        /// 스캔 중지
        /// </summary>
        public static bool StopScan()
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("stopScan");
        }

        /// <summary>
        /// 스캔 중인지 확인
        /// </summary>
        public static bool IsScanning()
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("isScanning");
        }

        /// <summary>
        /// Unknown addresses get a new device named UNKNOWN that is not added to the cache, so
        /// connect events always carry a non-null device.
        /// </summary>
        private static BluetoothDevice GetDevice(string address)
        {
            if (_discoveredDevices.IsNullOrEmpty() || !_discoveredDevices.ContainsKey(address))
                return new BluetoothDevice(address);
            else
                return _discoveredDevices[address];
        }

        /// <summary>
        /// 디바이스 연결
        /// </summary>
        public static bool Connect(BluetoothDevice device)
        {
            // False for a null device or no instance, without reaching the plugin.
            return device != null && _instance
                && Connect(device.address);
        }

        public static bool Connect(string address)
        {
            if (!_instance || string.IsNullOrEmpty(address))
                return false;

            // The plugin's return is reported right away through onConnect; onConnected is raised
            // separately by OnConnected.
            bool isSucceed = _plugin.Call<bool>("connect", address);
            onConnect?.Invoke(GetDevice(address), isSucceed);

            return isSucceed;
        }

        /// <summary>
        /// 디바이스 연결 여부
        /// </summary>
        public static bool IsConnected(BluetoothDevice device)
        {
            return device != null && _instance
                && IsConnected(device.address);
        }

        public static bool IsConnected(string address)
        {
            if (!_instance)
                return false;

            // Unlike Connect, a null or empty address is passed on to the plugin.
            return _plugin.Call<bool>("isConnected", address);
        }

        /// <summary>
        /// 디바이스 연결해제
        /// </summary>
        public static bool Disconnect(BluetoothDevice device)
        {
            return device != null && _instance
                && Disconnect(device.address);
        }

        public static bool Disconnect(string address)
        {
            if (!_instance || string.IsNullOrEmpty(address))
                return false;

            bool isSucceed = _plugin.Call<bool>("disconnect", address);
            onDisconnect?.Invoke(GetDevice(address), isSucceed);

            return isSucceed;
        }

        /// <summary>
        /// 모든 디바이스 연결해제
        /// </summary>
        public static void DisconnectAll()
        {
            if (!_instance)
                return;

            // No onDisconnect is raised here, unlike Disconnect.
            _plugin.Call("disconnectAll");
        }

        /// <summary>
        /// 디바이스로 디이터 쓰기
        /// </summary>
        public static bool Write(BluetoothDevice device, byte[] data)
        {
            return device != null && _instance
                && Write(device.address, data);
        }

        /// <summary>
        /// The write overloads differ in what they send: raw bytes, bytes for a given uuid, or an
        /// int with format and offset. Each goes to the plugin method named write and returns its
        /// result.
        /// </summary>
        public static bool Write(string address, byte[] data)
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("write", address, data);
        }

        public static bool Write(BluetoothDevice device, string uuid, byte[] data)
        {
            return device != null && _instance
                && Write(device.address, uuid, data);
        }

        public static bool Write(string address, string uuid, byte[] data)
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("write", address, uuid, data);
        }

        public static bool Write(BluetoothDevice device, string uuid, int value, int format, int offset)
        {
            return device != null && _instance
                && Write(device.address, uuid, value, format, offset);
        }

        public static bool Write(string address, string uuid, int value, int format, int offset)
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("write", address, uuid, value, format, offset);
        }

        /// <summary>
        /// 디바이스로 부터 정보 읽기
        /// </summary>
        public static bool ReadInformation(BluetoothDevice device, string uuid)
        {
            return device != null && _instance
                && ReadInformation(device.address, uuid);
        }

        public static bool ReadInformation(string address, string uuid)
        {
            if (!_instance)
                return false;

            return _plugin.Call<bool>("readInformation", address, uuid);
        }

        /// <summary>
        /// 디바이스로 부터 알림 설정
        /// </summary>
        public static bool SetNotification(BluetoothDevice device)
        {
            return device != null && _instance
                && SetNotification(device.address);
        }

        /// <summary>
        /// Needs an instance and a non-empty address; the overload below also requires a non-empty
        /// uuid.
        /// </summary>
        public static bool SetNotification(string address)
        {
            if (_instance)
                if (!string.IsNullOrEmpty(address))
                {
                    return _plugin.Call<bool>("setNotification", address);
                }

            return false;
        }

        public static bool SetNotification(string address, string uuid)
        {
            if (_instance && !string.IsNullOrEmpty(address))
                if (!string.IsNullOrEmpty(uuid))
                {
                    return _plugin.Call<bool>("setNotification", address, uuid);
                }

            return false;
        }

        void OnScanStarted()
        {
            onScanStarted?.Invoke();
        }

        void OnScanStopped()
        {
            onScanStopped?.Invoke();
        }

        void OnDiscover(string message)
        {
            BluetoothDevice device = JsonUtility.FromJson<BluetoothDevice>(message);
            // Only the first report for an address is kept and announced; repeats, even with a
            // different name, are ignored until the next StartScan clears the cache.
            if (!_discoveredDevices.ContainsKey(device.address))
            {
                _discoveredDevices.Add(device.address, device);
                onDiscover?.Invoke(device);
            }
        }

        void OnConnected(string message)
        {
            // Builds a fresh device from the JSON rather than reusing the cached one.
            onConnected?.Invoke(JsonUtility.FromJson<BluetoothDevice>(message));
        }

        void OnReady(string message)
        {
            onReady?.Invoke(JsonUtility.FromJson<BluetoothDevice>(message));
        }

        void OnDisconnected(string message)
        {
            onDisconnected?.Invoke(JsonUtility.FromJson<BluetoothDevice>(message));
        }

        void OnRead(string message)
        {
            // Decodes with the message's format, so onRead can receive null for an empty value or
            // an unknown format.
            Bundle bundle = JsonUtility.FromJson<Bundle>(message);
            if (bundle != null)
                onRead?.Invoke(bundle.device, bundle.message.GetValueToByteArray());
        }

        void OnReadInformation(string message)
        {
            Bundle bundle = JsonUtility.FromJson<Bundle>(message);
            // Passes the message text as is, without decoding.
            if (bundle != null)
                onReadInformation?.Invoke(bundle.device, bundle.message.value);
        }

        void OnError(string message)
        {
            Bundle bundle = JsonUtility.FromJson<Bundle>(message);
            if (bundle != null)
                onError?.Invoke(bundle.device, bundle.message.value);
        }
    }
}
