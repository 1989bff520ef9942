/*
 * Checks the Bluetooth bridge end to end: each test calls the static Bluetooth API, or clicks and
 * types into the panel's controls found by GameObject name. Every test calls Player.Settle before
 * checking, and the asserts expect events and panel text only after that call. Event listeners
 * write short strings into _seen, so one assert on _seen checks both which events fired and their
 * order. The peripherals at ONE and TWO answer with the names Echo-1 and Echo-2.
 */
using System.Collections.Generic;
using System.Linq;
using com.dormetix.unity.bluetooth;
using DormeTix.Unity.Engine.IO;
using Example;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The Bluetooth bridge and its Android plugin (stand-in) with the panel's two echoing peripherals.
    public class BluetoothTests : SceneTest
    {
        private const string ONE = "02:BE:00:00:00:01", TWO = "02:BE:00:00:00:02";
        /// <summary>
        /// Events recorded by the listeners in the order raised; xUnit builds a new test object for
        /// each test, so the list starts empty in each test.
        /// </summary>
        private readonly List<string> _seen = new List<string>();

        public BluetoothTests()
        {
            GameObject canvas = new GameObject("Canvas");
            // Building under an inactive canvas keeps the panel's components from waking until the
            // whole hierarchy exists; activating the canvas then wakes them together.
            canvas.SetActive(false);
            BluetoothPanel.Build(canvas);
            canvas.SetActive(true);
            Player.Settle();
        }

        private static void Click(string name)
        {
            // Click must report that it reached the object, and the settle lets the next step see
            // the panel's reaction.
            Assert.True(Player.Click(GameObject.Find(name)));
            Player.Settle();
        }

        [Fact]
        public void ScanListsBothPeripheralsWhileEnabled()
        {
            Bluetooth.onScanStarted.AddListener(() => _seen.Add("started"));
            Bluetooth.onScanStopped.AddListener(() => _seen.Add("stopped"));
            Assert.True(Bluetooth.Disable());
            // Because of the ||, StartScan runs only once IsEnabled has answered false, and the
            // assert needs StartScan to return false as well: a disabled adapter refuses to scan.
            Assert.False(Bluetooth.IsEnabled() || Bluetooth.StartScan());
            Assert.True(Bluetooth.Enable() && Bluetooth.IsEnabled());

            Assert.True(Bluetooth.StartScan());
            Player.Settle();
            Assert.True(Bluetooth.IsScanning());
            // Both peripherals are listed, Echo-1 before Echo-2, and the list is read while the
            // scan is still running.
            Assert.Equal(new[] { "Echo-1 " + ONE, "Echo-2 " + TWO }, Bluetooth.GetDiscoveredDevices().Select(d => d.name + " " + d.address));
            Assert.True(Bluetooth.StopScan());
            Player.Settle();
            Assert.False(Bluetooth.IsScanning());
            Assert.Equal(new[] { "started", "stopped" }, _seen);
        }

        [Fact]
        public void ConnectRaisesConnectedThenReady()
        {
            Bluetooth.onConnect.AddListener((d, ok) => _seen.Add($"connect {d.address} {ok}"));
            Bluetooth.onConnected.AddListener(d => _seen.Add("connected " + d.name));
            Bluetooth.onReady.AddListener(d => _seen.Add("ready " + d.name));

            Assert.True(Bluetooth.Connect(TWO));
            Player.Settle();
            // One Connect call raises three events in this order: onConnect with the result true,
            // then onConnected, then onReady.
            Assert.Equal(new[] { $"connect {TWO} True", "connected Echo-2", "ready Echo-2" }, _seen);
            Assert.True(Bluetooth.IsConnected(TWO));
            Assert.False(Bluetooth.IsConnected(ONE));
        }

        [Fact]
        public void PanelWritesAndShowsTheEcho()
        {
            Click("BT.Scan");
            // The panel's Connect is clicked without the test choosing a peripheral, and the dump
            // shows Echo-1 connected while Echo-2 is still listed; the written "ping" is shown
            // back as "echo: ping".
            Click("BT.Connect");
            Assert.True(Player.Type(GameObject.Find("BT.Message"), "ping"));
            Click("BT.Write");
            string shown = Player.Dump();
            Assert.Contains("Echo-2 " + TWO, shown);
            Assert.Contains("BT.State: \"connected Echo-1\"", shown);
            Assert.Contains("BT.Echo: \"echo: ping\"", shown);
        }

        [Fact]
        public void ReadInformationAnswersWhatThePeripheralHolds()
        {
            Bluetooth.onReadInformation.AddListener((d, value) => _seen.Add(d.address + " " + value));
            Bluetooth.Connect(ONE);
            Player.Settle();

            // Reading DEVICE_NAME answers through onReadInformation with the peripheral's own
            // name.
            Assert.True(Bluetooth.ReadInformation(ONE, BluetoothPlugin.DEVICE_NAME));
            Player.Settle();
            Assert.Equal(new[] { ONE + " Echo-1" }, _seen);
        }

        [Fact]
        public void NotificationMakesLaterWritesComeBack()
        {
            const string LEVEL = "00002a19-0000-1000-8000-00805f9b34fb";
            const int UINT16 = 0x12;
            List<byte[]> read = new List<byte[]>();
            Bluetooth.onRead.AddListener((d, data) => read.Add(data));
            Bluetooth.Connect(ONE);
            Player.Settle();

            Assert.True(Bluetooth.Write(ONE, LEVEL, 0x1234, UINT16, 0));
            Player.Settle();
            // With no notification set on the characteristic, a write brings nothing back through
            // onRead.
            Assert.Empty(read);
            Assert.True(Bluetooth.SetNotification(ONE, LEVEL));
            Assert.True(Bluetooth.Write(ONE, LEVEL, 0x5678, UINT16, 1));
            Player.Settle();
            // Only the write made after SetNotification comes back: three bytes, a 0 and then
            // 0x5678 low byte first, 0x78 then 0x56.
            Assert.Equal(new byte[] { 0, 0x78, 0x56 }, Assert.Single(read));
        }

        [Fact]
        public void DisconnectAndDisconnectAll()
        {
            Bluetooth.onDisconnect.AddListener((d, ok) => _seen.Add($"disconnect {d.address} {ok}"));
            Bluetooth.onDisconnected.AddListener(d => _seen.Add("disconnected " + d.name));
            Bluetooth.Connect(ONE);
            Bluetooth.Connect(TWO);
            Player.Settle();

            Assert.True(Bluetooth.Disconnect(ONE));
            Player.Settle();
            Assert.False(Bluetooth.IsConnected(ONE));
            Assert.True(Bluetooth.IsConnected(TWO));
            Bluetooth.DisconnectAll();
            Player.Settle();
            Assert.False(Bluetooth.IsConnected(TWO));
            // Disconnect raises both onDisconnect and onDisconnected, while DisconnectAll raises
            // only onDisconnected, so Echo-2 appears once in the list.
            Assert.Equal(new[] { $"disconnect {ONE} True", "disconnected Echo-1", "disconnected Echo-2" }, _seen);
        }

        [Fact]
        public void ConnectToUnknownAddressRaisesError()
        {
            const string NONE = "02:BE:00:00:00:09";
            Bluetooth.onConnected.AddListener(d => _seen.Add("connected"));
            Bluetooth.onError.AddListener((d, error) => _seen.Add(d.address + " " + error));

            Bluetooth.Connect(NONE);
            Player.Settle();
            // An address with no peripheral raises no onConnected event, only onError with
            // "connection failed", and it does not count as connected.
            Assert.Equal(new[] { NONE + " connection failed" }, _seen);
            Assert.False(Bluetooth.IsConnected(NONE));
        }
    }
}
