/*
 * Builds the Bluetooth section of the example canvas under a child named BT, with buttons that
 * call the static Bluetooth API and texts that are updated from its events. Two peripherals are
 * registered with the plugin before the Bluetooth component is added. The connected device lives
 * in the static _device field: onReady sets it, onDisconnected clears it, and Write, Read and
 * Disconnect pass it on, so those calls act on null until a connection is ready.
 */
using System.Linq;
using System.Text;
using com.dormetix.unity.bluetooth;
using DormeTix.Unity.Engine.IO;
using TMPro;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The Android Bluetooth bridge with two stand-in peripherals that echo. Scan lists them, Connect joins the
    /// first found, Write sends the message field's text and shows the echo, Read shows the name the device holds,
    /// Disconnect leaves it.
    /// </summary>
    public static class BluetoothPanel
    {
        private static BluetoothDevice _device;

        public static GameObject Build(GameObject canvas)
        {
            BluetoothPlugin.AddPeripheral("Echo-1", "02:BE:00:00:00:01");
            BluetoothPlugin.AddPeripheral("Echo-2", "02:BE:00:00:00:02");
            // Reset so that a rebuilt panel does not keep a device from an earlier build.
            _device = null;
            GameObject root = Scene.Object("BT", canvas);
            Scene.Add<Bluetooth>("Bluetooth", root).Set("_filterUuids", new[] { new UuidBundle() });
            TMP_Text devices = Scene.Text("BT.Devices", root), state = Scene.Text("BT.State", root, "disconnected");
            TMP_Text echo = Scene.Text("BT.Echo", root);
            TMP_InputField message = Scene.Add<TMP_InputField>("BT.Message", root);
            message.text = "hello";

            Scene.Button("BT.Scan", root, "Scan").onClick.AddListener(() => Bluetooth.StartScan());
            // Connects to the first discovered device, or passes null when nothing has been
            // discovered yet.
            Scene.Button("BT.Connect", root, "Connect").onClick.AddListener(() => Bluetooth.Connect(Bluetooth.GetDiscoveredDevices().FirstOrDefault()));
            Scene.Button("BT.Write", root, "Write").onClick.AddListener(() => Bluetooth.Write(_device, Encoding.UTF8.GetBytes(message.text)));
            Scene.Button("BT.Read", root, "Read").onClick.AddListener(() => Bluetooth.ReadInformation(_device, BluetoothPlugin.DEVICE_NAME));
            Scene.Button("BT.Disconnect", root, "Disconnect").onClick.AddListener(() => Bluetooth.Disconnect(_device));

            Bluetooth.onScanStarted.AddListener(() => devices.text = "scanning");
            // Each discovery rewrites the whole list from GetDiscoveredDevices instead of
            // appending d, one name and address per line.
            Bluetooth.onDiscover.AddListener(d => devices.text = string.Join("\n", Bluetooth.GetDiscoveredDevices().Select(x => x.name + " " + x.address)));
            Bluetooth.onReady.AddListener(d => { _device = d; state.text = "connected " + d.name; });
            Bluetooth.onDisconnected.AddListener(d => { _device = null; state.text = "disconnected"; });
            Bluetooth.onRead.AddListener((d, data) => echo.text = "echo: " + Encoding.UTF8.GetString(data));
            Bluetooth.onReadInformation.AddListener((d, value) => echo.text = "name: " + value);
            Bluetooth.onError.AddListener((d, error) => state.text = "error: " + error);
            return root;
        }
    }
}
