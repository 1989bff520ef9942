/*
 * Runs the Rayson, Shenzhen and Microchip controllers against modules from BluetoothModule.Create
 * through Rig. Rig makes a module of the given type, plugs it into a port and builds the matching
 * controller. The job theories open the controller at the module's rate and run one job, then
 * check the module's own fields; for the writing jobs they also read the values back with
 * AssertReadBack. The failure theories break the link after opening: they close the controller,
 * unplug the module, wrap it in CutShort to shorten its replies, or move it to another rate.
 * GetTargetController_FindsTheTypeAndTheRate checks that a ModuleSetting finds the type and rate
 * from the device path alone.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using DormeTix.Unity.EmbeddedSystem.Bluetooth;
using DormeTix.Unity.EmbeddedSystem.IO;
using StandIn.Devices;
using Xunit;

namespace Tests
{
    // The three Bluetooth module controllers against stand-in modules on stand-in USB ports (run under stubs/usb-ports).
    public class ControllerTests
    {
        private const string PEER = "0A:1B:2C:3D:4E:5F";

        private sealed class Rig : IDisposable
        {
            public readonly BluetoothModule Module;
            public readonly UsbPort Port;
            public readonly Controller Controller;

            public Rig(ModuleType type)
            {
                // The module is created from the enum name, so each ModuleType name used here must
                // be one that BluetoothModule.Create accepts.
                Module = BluetoothModule.Create(type.ToString());
                Port = UsbPort.Plug(Module);
                switch (type)
                {
                    case ModuleType.RAYSON: Controller = new DormeTix.Unity.EmbeddedSystem.Bluetooth.Rayson.Controller(); break;
                    case ModuleType.SHENZHEN: Controller = new DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen.Controller(); break;
                    // MICROCHIP falls to the default branch, as would any other ModuleType value.
                    default: Controller = new DormeTix.Unity.EmbeddedSystem.Bluetooth.Microchip.Controller(); break;
                }
            }

            // Opens the port at the module's rate.
            public Controller Open()
            {
                Assert.True(Controller.Open(Port.DevicePath, Module.Baud));
                return Controller;
            }

            // Sets a master paired to PEER, with auto-connect and auto-search on.
            public void MakeMaster()
            {
                Module.IsMaster = true;
                Module.PairAddress = PEER;
                Module.AutoConnect = Module.AutoSearch = true;
            }

            // What the controller reads back with the port at the module's rate now (as the tool finds it again).
            public void AssertReadBack(string name, int baud)
            {
                // The controller is switched to the module's present rate before reading, so the
                // baud check compares what the module reports with the expected rate; the casts
                // treat Baudrate's values as the rates themselves.
                Controller.baudrate = (Baudrate)Module.Baud;
                // Module here is the controller's Module type, not Rig's field of the same name,
                // which holds the plugged module.
                Module read = Controller.GetModuleInformation();
                Assert.Equal(name, read.name);
                Assert.Equal(Module.Address, read.address);
                Assert.Equal((Baudrate)baud, read.baudrate);
            }

            public void Dispose()
            {
                // ClosedPort_EveryJobFails has already closed the controller, so in that test
                // Close runs a second time here.
                Controller.Close();
                Port.Dispose();
            }
        }

        // A module whose every reply is cut short by cut, as a read that stops early.
        private sealed class CutShort : BluetoothModule
        {
            private readonly BluetoothModule _module;
            private readonly Func<string, string> _cut;

            /// <summary>
            /// The wrapper is built at the wrapped module's current rate, so the port that is
            /// already open still matches it.
            /// </summary>
            public CutShort(BluetoothModule module, Func<string, string> cut) : base(module.Baud)
            {
                _module = module;
                _cut = cut;
            }

            protected override void Take(char c, StringBuilder input, StringBuilder reply)
            {
                // Each byte is handed on to the wrapped module by itself and only the answer to
                // that byte is cut; the input buffer is not used.
                reply.Append(_cut(Encoding.UTF8.GetString(_module.Receive(new[] { (byte)c }))));
            }
        }

        // Ends a reply after its first line, before the module's OK.
        private static string FirstLine(string answer)
        {
            // For "A\r\nOK\r\n", IndexOf finds the break at 1 and Substring(0, 3) keeps "A\r\n";
            // an answer with no line break is kept whole.
            return answer.Contains("\r\n") ? answer.Substring(0, answer.IndexOf("\r\n") + 2) : answer;
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void GetModuleInformation_ReadsNameAddressAndRate(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                rig.Module.Name = "Alpha";
                // Name and rate are set before Open, so the controller opens at 19200 and has to
                // read these values rather than the module's defaults.
                rig.Module.Baud = 19200;

                Module read = rig.Open().GetModuleInformation();

                Assert.Equal(type, read.type);
                Assert.Equal("Alpha", read.name);
                Assert.Equal(rig.Module.Address, read.address);
                Assert.Equal(Baudrate._19200, read.baudrate);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void SetModuleInformation_WritesNameAndRate(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                // The controller writes through the port, and the asserts then look at the
                // module's own fields.
                Assert.True(rig.Open().SetModuleInformation(new Module(type) { name = "Bravo", baudrate = Baudrate._57600 }));

                Assert.Equal("Bravo", rig.Module.Name);
                Assert.Equal(57600, rig.Module.Baud);
                if (type == ModuleType.RAYSON)
                    Assert.Null(rig.Module.Pin); // its SetModuleInformation turns the PIN off
                rig.AssertReadBack("Bravo", 57600);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void PairAsSlave_LeavesMasterModeAndTakesTheMastersRate(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                rig.MakeMaster();
                // With false, the plugged module becomes the slave of this master: it must drop
                // master mode and its pair address and switch to the master's 19200.
                Module master = new Module(type) { name = "Master", address = PEER, baudrate = Baudrate._19200 };

                Assert.True(rig.Open().Pair(master, false));

                Assert.False(rig.Module.IsMaster);
                Assert.Null(rig.Module.PairAddress);
                Assert.Equal(19200, rig.Module.Baud);
                Assert.Equal(type == ModuleType.RAYSON, rig.Module.AutoConnect); // Rayson's leaves auto-connect as it was
                // The name stays the default "ROBO", and the read-back runs at the master's rate,
                // which the module now uses.
                rig.AssertReadBack("ROBO", 19200);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void PairAsMaster_StoresTheSlavesAddressAndConnectsToIt(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                // The slave is never plugged in; only its address and rate are passed, and the
                // master keeps its own rate, saved in baud beforehand.
                BluetoothModule slave = BluetoothModule.Create(type.ToString());
                int baud = rig.Module.Baud;

                Assert.True(rig.Open().Pair(new Module(type) { name = "ROBO", address = slave.Address, baudrate = (Baudrate)slave.Baud }, true));

                Assert.True(rig.Module.IsMaster);
                Assert.Equal(slave.Address, rig.Module.PairAddress);
                Assert.True(rig.Module.AutoConnect);
                rig.AssertReadBack("ROBO", baud);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void Unpair_MakesAMasterASlaveWithNoPairAddress(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                rig.MakeMaster();

                Assert.True(rig.Open().Unpair());

                Assert.False(rig.Module.IsMaster);
                Assert.Null(rig.Module.PairAddress);
                Assert.Equal(type == ModuleType.RAYSON, rig.Module.AutoConnect);
                Assert.Equal(type != ModuleType.SHENZHEN, rig.Module.AutoSearch); // only Shenzhen's has auto-search
                // After Unpair the module is read back at its default rate, DefaultBaud.
                rig.AssertReadBack("ROBO", rig.Module.DefaultBaud);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void FactoryReset_RestoresTheDefaults(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                rig.MakeMaster();
                rig.Module.Name = "Charlie";
                rig.Module.Pin = "0000";
                rig.Module.Baud = 57600;

                Assert.True(rig.Open().FactoryReset());

                // A new module of the same type supplies the default rate to compare with, since
                // the rig's module was moved to 57600.
                BluetoothModule fresh = BluetoothModule.Create(type.ToString());
                Assert.Equal(("ROBO", "1234", fresh.Baud), (rig.Module.Name, rig.Module.Pin, rig.Module.Baud));
                // Master mode, pair address, auto-connect and auto-search are all cleared,
                // including the flags MakeMaster turned on.
                Assert.Equal((false, null, false, false), (rig.Module.IsMaster, rig.Module.PairAddress, rig.Module.AutoConnect, rig.Module.AutoSearch));
                rig.AssertReadBack("ROBO", fresh.Baud);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void ClosedPort_EveryJobFails(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                rig.Open();
                // The controller was opened and then closed, so every job below runs on a
                // controller that no longer holds the port open.
                rig.Controller.Close();
                Module module = new Module(type) { name = "Delta", address = PEER, baudrate = Baudrate._9600 };

                // A closed controller gives null for the information, unlike an open port with no
                // module, which gives a Module object with empty values.
                Assert.Null(rig.Controller.GetModuleInformation());
                Assert.False(rig.Controller.SetModuleInformation(module));
                Assert.False(rig.Controller.Pair(module, true));
                Assert.False(rig.Controller.Pair(module, false));
                Assert.False(rig.Controller.Unpair());
                Assert.False(rig.Controller.FactoryReset());
                // The module still has its default name and is still a slave, so none of the
                // failing jobs reached it.
                Assert.Equal("ROBO", rig.Module.Name);
                Assert.False(rig.Module.IsMaster);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void NoModule_ReadsNothingAndWritesFail(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                Controller controller = rig.Open();
                // The port stays open but no module answers, as if the module had been pulled out
                // after opening.
                rig.Port.Module = null;

                // Entering command mode fails, yet the read still returns a Module object, with an
                // empty name and Baudrate.NONE.
                Assert.False(controller.EnterCommandMode());
                Module read = controller.GetModuleInformation();
                Assert.True(string.IsNullOrEmpty(read.name));
                Assert.Equal(Baudrate.NONE, read.baudrate);
                Assert.False(controller.SetModuleInformation(new Module(type) { name = "Echo", baudrate = Baudrate._9600 }));
                // Shenzhen's controller has one more write, SetRemotePairAddress, and it must fail
                // the same way.
                if (controller is DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen.Controller shenzhen)
                    Assert.False(shenzhen.SetRemotePairAddress(PEER));
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        public void RepliesCutBeforeOK_FailAndKeepThePortsRate(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                Controller controller = rig.Open();
                // The rate is saved before the replies are cut, to show that a failed SetBaudrate
                // leaves the controller's rate as it was.
                Baudrate rate = controller.baudrate;
                rig.Port.Module = new CutShort(rig.Module, FirstLine);

                Assert.False(controller.SetName("Golf"));
                // The requested rate always differs from the current one: 9600 moves to 57600, and
                // any other rate moves to 9600.
                Assert.False(controller.SetBaudrate(rate == Baudrate._9600 ? Baudrate._57600 : Baudrate._9600));
                Assert.Equal(rate, controller.baudrate);
                // Each type's own writes also fail when the OK is cut off; a tuple compares all of
                // their results in one assert.
                if (controller is DormeTix.Unity.EmbeddedSystem.Bluetooth.Rayson.Controller rayson)
                    Assert.Equal((false, false, false, false, false), (rayson.DisablePinCode(), rayson.SetMode(ModuleMode.MASTER),
                        rayson.ClearPairAddress(), rayson.SetPairAddress(PEER), rayson.SetAutoConnectMode(true)));
                else if (controller is DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen.Controller shenzhen)
                    Assert.Equal((false, false, false, false, false, false), (shenzhen.SetMode(ModuleMode.MASTER), shenzhen.SetAutoConnectMode(true),
                        shenzhen.SetAutoSearchMode(false), shenzhen.ClearPairAddress(), shenzhen.Reset(), shenzhen.Reboot()));
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        public void ValuesCutShort_ReadAsTheDefaults(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                Controller controller = rig.Open();
                // Shenzhen's "+KEY=" lines lose their values, Rayson's address its last bytes.
                rig.Port.Module = new CutShort(rig.Module, answer => Regex.Replace(answer, @"(\+[A-Z]+=|02[0-9A-F]{4})[^\r]*", "$1"));

                // The regex turns "+NAME=ROBO" into "+NAME=" and "02ABCD1234" into "02ABCD"; from
                // such a partial address GetAddress gives DEFAULT_ADDRESS.
                Assert.Equal(Module.DEFAULT_ADDRESS, controller.GetAddress());
                if (controller is DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen.Controller shenzhen)
                    Assert.Equal((Baudrate.NONE, ModuleMode.NONE, false, false),
                        (shenzhen.GetBaudrate(), shenzhen.GetMode(), shenzhen.GetAutoConnectMode(), shenzhen.GetAutoSearchMode()));
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON)]
        [InlineData(ModuleType.SHENZHEN)]
        [InlineData(ModuleType.MICROCHIP)]
        public void ModuleAtAnotherRate_HearsNothing(ModuleType type)
        {
            using (Rig rig = new Rig(type))
            {
                Controller controller = rig.Open();
                // The module moves off the port's rate: 9600 goes to 115200, and any other rate
                // goes to 9600.
                rig.Module.Baud = rig.Module.Baud == 9600 ? 115200 : 9600;

                Assert.True(string.IsNullOrEmpty(controller.GetModuleInformation().name));
                Assert.False(controller.SetModuleInformation(new Module(type) { name = "Foxtrot", baudrate = Baudrate._19200 }));
                // The module keeps its name and does not take 19200, so nothing written at the
                // wrong rate reached it.
                Assert.Equal("ROBO", rig.Module.Name);
                Assert.NotEqual(19200, rig.Module.Baud);
            }
        }

        [Theory]
        [InlineData(ModuleType.RAYSON, 57600)]
        [InlineData(ModuleType.SHENZHEN, 9600)]
        [InlineData(ModuleType.MICROCHIP, 19200)]
        public void GetTargetController_FindsTheTypeAndTheRate(ModuleType type, int baud)
        {
            using (Rig rig = new Rig(type))
            {
                rig.Module.Baud = baud;

                // A ModuleSetting is added to a new GameObject just to call GetTargetController,
                // which gets only the device path, with no type or rate.
                Controller found = new UnityEngine.GameObject().AddComponent<Galbetro.Tool.Bluetooth.ModuleSetting>().GetTargetController(rig.Port.DevicePath);

                // The controller found reports the module's type and its set rate, and it is
                // returned closed.
                Assert.Equal((type, (Baudrate)baud, false), (found.type, found.baudrate, found.IsOpen()));
            }
        }
    }
}
