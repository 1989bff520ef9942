using System.Linq;
using Example;
using Galbetro.Tool.Bluetooth;
using StandIn;
using StandIn.Devices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The tool's jobs, typed into the scene as the start builds it, on stand-in modules.</summary>
    public class ToolTests : SceneTest
    {
        /// <summary>
        /// Settles after every line, so each command sees the scene the previous one left.
        /// </summary>
        private static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Command(line);
                Player.Settle();
            }
        }

        /// <summary>
        /// Null when no active object has the name, which tests use to check that a field is
        /// hidden. Otherwise it prefers a TMP text and falls back to an input field's text.
        /// </summary>
        private static string Text(string name)
        {
            GameObject go = GameObject.Find(name);
            return go == null ? null : go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<TMP_InputField>().text;
        }

        private static bool Interactable(string name)
        {
            return GameObject.Find(name).GetComponent<Selectable>().interactable;
        }

        /// <summary>The scene with these modules plugged in, each at 115200 so that it's found at the first rate.</summary>
        private static BluetoothModule[] Modules(params string[] types)
        {
            ToolScene.Build(types);
            Player.Settle();
            return ToolScene.ports.Select(p => p.Module).Select(m => { m.Baud = 115200; return m; }).ToArray();
        }

        /// <summary>
        /// The dropdown is opened first. The option index is found by matching the port's device
        /// path; FindIndex gives -1 if the path is not listed.
        /// </summary>
        private static void Choose(string side, int port)
        {
            Do($"click {side}.Port");
            string path = ToolScene.ports[port].DevicePath;
            Do($"choose {side}.Port {GameObject.Find(side + ".Port").GetComponent<PortDropdown>().options.FindIndex(o => o.text == path)}");
        }

        [Fact]
        public void PortListShowsEachPortAndChoosingOneEnablesCheckPairAndUnpair()
        {
            Modules("rayson", "shenzhen");
            Assert.False(Interactable("Pair"));

            Do("click Left.Port");
            // Sorted because the options may be listed in another order.
            Assert.Equal(new[] { "/dev/ttyUSB0", "/dev/ttyUSB1" }, GameObject.Find("Left.Port").GetComponent<PortDropdown>().options.Select(o => o.text).OrderBy(t => t));
            // Which port option 1 holds is not fixed, so only the caption's prefix is checked.
            Do("choose Left.Port 1");

            Assert.StartsWith("/dev/ttyUSB", Text("Left.PortCaption"));
            Assert.True(Interactable("Left.Check") && Interactable("Pair") && Interactable("Unpair"));
        }

        [Fact]
        public void CheckDetectsTheModuleAndItsRateAndShowsItsInformation()
        {
            BluetoothModule[] m = Modules("shenzhen", "rayson");
            // The second port's module gets a custom name and 19200, so Check has to find a rate
            // other than the 115200 set by Modules and read the name from the module.
            m[1].Name = "ROVER";
            m[1].Baud = 19200;
            Choose("Left", 1);

            Do("click Left.Check");

            Assert.Equal(new[] { "BT-N007", "ROVER", m[1].Address, "19200" }, new[] { Text("Left.Model"), Text("Left.Name"), Text("Left.Address"), Text("Left.BaudCaption") });
        }

        [Fact]
        public void CheckOnAPortWithNoModuleShowsTheFailure()
        {
            Modules("rayson");
            // The port stays listed, but its module is replaced by none before it is chosen.
            Do("plug 0 none");
            Choose("Left", 0);

            Do("click Left.Check");

            // Both the side's message and the guide show their failure texts, and the model field
            // stays hidden.
            Assert.StartsWith("블루투스 정보를 확인할 수 없습니다.", Text("Left.Message"));
            Assert.StartsWith("1. 블루투스 연결 상태를 확인해 주세요.", Text("GuideText"));
            Assert.Null(GameObject.Find("Left.Model"));
        }

        [Fact]
        public void ApplyWritesTheEditedNameAndRateAndCancelRestoresTheShownValues()
        {
            BluetoothModule[] m = Modules("rayson");
            Choose("Left", 0);

            // Baud option 1 is expected to be 19200. Apply writes the name and rate to the module,
            // and the shown texts follow.
            Do("click Left.Check", "click Left.NameEdit", "type Left.Name ROBOT7", "click Left.Baud", "choose Left.Baud 1", "click Left.Apply");

            Assert.Equal(("ROBOT7", 19200), (m[0].Name, m[0].Baud));
            Assert.Equal(("ROBOT7", "19200"), (Text("Left.Name"), Text("Left.BaudCaption")));

            // A new edit brings Apply back. Cancel then drops the unsaved OTHER, shows ROBOT7
            // again and hides Apply.
            Do("click Left.NameEdit", "type Left.Name OTHER");
            Assert.NotNull(GameObject.Find("Left.Apply"));
            Do("click Left.Cancel");

            Assert.Equal("ROBOT7", Text("Left.Name"));
            Assert.Null(GameObject.Find("Left.Apply"));
        }

        [Fact]
        public void ResetToggleShowsTheDefaultsAndApplyResetsTheModuleAndWritesThem()
        {
            BluetoothModule[] m = Modules("rayson");
            m[0].Name = "CUSTOM";
            m[0].IsMaster = true;
            m[0].PairAddress = "02:00:00:AA:BB:CC";
            Choose("Left", 0);

            // The reset toggle shows the defaults ROBO and 9600 before anything is written. Apply
            // then also clears master mode and the pair address and turns the toggle off.
            Do("click Left.Check", "click Left.Reset");
            Assert.Equal(("ROBO", "9600"), (Text("Left.Name"), Text("Left.BaudCaption")));
            Do("click Left.Apply");

            Assert.Equal(("ROBO", 9600, false, null), (m[0].Name, m[0].Baud, m[0].IsMaster, m[0].PairAddress));
            Assert.Equal(("ROBO", "9600", "(off)"), (Text("Left.Name"), Text("Left.BaudCaption"), Scene.Describe(GameObject.Find("Left.ResetToggle").GetComponent<DormeTix.Unity.Engine.UI.SlideToggle>())));
        }

        [Fact]
        public void SinglePortPairingGuidesEachStepAndPairsTheMasterToTheSlave()
        {
            BluetoothModule master = Modules("rayson")[0];
            Choose("Left", 0);

            // The single port is used in turn: the master is checked, a shenzhen slave replaces it
            // on port 0, and then the rayson master is plugged back as the very same object.
            Do("click Pair");
            Assert.StartsWith("마스터 모드로 사용할 블루투스의 정보를 확인했습니다.", Text("GuideText"));
            Do("plug 0 shenzhen", "click Guide.Next");
            BluetoothModule slave = ToolScene.ports[0].Module;
            Assert.StartsWith("슬레이브 모드 설정이 완료되었습니다.", Text("GuideText"));
            Do("plug 0 rayson", "click Guide.Next");

            Assert.Same(master, ToolScene.ports[0].Module);
            Assert.Equal("블루투스의 페어링이 완료되었습니다.", Text("GuideText"));
            Assert.Equal((true, slave.Address, false), (master.IsMaster, master.PairAddress, slave.IsMaster));
            Assert.False(GameObject.Find("Pair").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void PairWithNoPortChosenAsksForOne()
        {
            Modules();
            Toggle pair = GameObject.Find("Pair").GetComponent<Toggle>();
            Assert.False(pair.interactable);

            // Set in code, past the toggle's non-interactable state, to reach the branch for a
            // pair with no port chosen.
            pair.isOn = true;
            Player.Settle();

            Assert.Equal("사용할 장치를 선택 후 다시 시도해 주세요.", Text("GuideText"));
            Assert.False(pair.isOn);
        }

        [Fact]
        public void DualPortPairingMakesTheRightTheSlaveAndTheLeftTheMaster()
        {
            BluetoothModule[] m = Modules("rayson", "shenzhen");
            // The Right side exists only after switching the setting type, and that mode shows no
            // guide text.
            Assert.Null(GameObject.Find("Right.Port"));

            Do("click SettingType");
            Assert.Null(GameObject.Find("GuideText"));
            Choose("Left", 0);
            Choose("Right", 1);
            Do("click Pair");

            // The left module becomes master and is paired to the right module's address; the
            // right stays a slave.
            Assert.Equal((true, m[1].Address, false), (m[0].IsMaster, m[0].PairAddress, m[1].IsMaster));
            Assert.False(GameObject.Find("Pair").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void UnpairUnpairsTheChosenModules()
        {
            BluetoothModule[] m = Modules("rayson", "shenzhen");
            foreach (BluetoothModule module in m)
            {
                module.IsMaster = true;
                // Both modules start as paired masters, so Unpair must clear each of them.
                module.PairAddress = "02:00:00:AA:BB:CC";
            }
            Do("click SettingType");
            Choose("Left", 0);
            Choose("Right", 1);

            Do("click Unpair");

            Assert.All(m, module => Assert.Equal((false, null), (module.IsMaster, module.PairAddress)));
            Assert.Equal("블루투스 페어링이 해제되었습니다.", Text("Right.Message"));
            Assert.False(GameObject.Find("Unpair").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void ResetButtonAndGuideCancelPutTheSettingsBackToNone()
        {
            Modules("rayson");
            Choose("Left", 0);

            // Reset hides the checked information and brings back the first guide. Cancelling a
            // started pairing does the same, removes Next and turns Pair off.
            Do("click Left.Check", "click Reset");
            Assert.Null(GameObject.Find("Left.Model"));
            Assert.Equal("블루투스를 PC와 연결해 주세요.", Text("GuideText"));

            Do("click Pair", "click Guide.Cancel");
            Assert.Equal("블루투스를 PC와 연결해 주세요.", Text("GuideText"));
            Assert.Null(GameObject.Find("Guide.Next"));
            Assert.False(GameObject.Find("Pair").GetComponent<Toggle>().isOn);
        }
    }
}
