using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DanielLochner.Assets.SimpleScrollSnap;
using DormeTix.Unity.Engine;
using DormeTix.Unity.Engine.IO;
using DormeTix.Unity.Engine.UI;
using Example;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The library's static state (loader flags and listeners, screen) back to the start for each test.</summary>
    public abstract class LibraryTest : SceneTest
    {
        protected LibraryTest()
        {
            PrefabLoader.isLoaderBusy = PrefabLoader.isUnloaderBusy = false;
            PrefabLoader.onLoadProgress.RemoveAllListeners();
            PrefabLoader.onUnloadProgress.RemoveAllListeners();
            Screen.SetResolution(1920, 1080, false);
        }

        protected static GameObject Find(string name)
        {
            return GameObject.Find(name);
        }

        protected static T Get<T>(string name)
        {
            return Find(name).GetComponent<T>();
        }

        protected static string Text(string name)
        {
            return Get<TMP_Text>(name).text;
        }

        protected static void Click(string name)
        {
            Assert.True(Player.Click(Find(name)), name);
            Player.Settle();
        }

        protected static void Same(Color expected, Color actual)
        {
            Assert.Equal(expected.ToString(), actual.ToString());
        }

        /// <summary>An inactive root to build under before activating.</summary>
        protected static GameObject Root()
        {
            GameObject root = new GameObject("Root");
            root.SetActive(false);
            return root;
        }
    }

    // The library's jobs L1 and L3-L11 through the library scene, as the typed input drives it (run under stubs/usb-ports).
    public class LibraryJobTests : LibraryTest
    {
        public LibraryJobTests()
        {
            LibraryScene.Build();
            Player.Settle();
        }

        [Fact]
        public void L1_UsbSerial_ScansConnectsByComNameWritesReceivesAndDisconnects()
        {
            string device = ToolScene.ports[0].DevicePath, com = ToolScene.ports[0].ComName;
            Click("Usb.Scan");
            Assert.True(Player.RunUntil(() => Text("Usb.Scan.Result") == "scanning: " + device, 5));
            Click("Usb.Connect");
            Assert.Equal("connected " + com, Text("Usb.Connect.Result"));
            Assert.True(UsbSerial.IsConnected(com));
            Click("Usb.Write");
            Click("Usb.Receive");
            Assert.True(Player.RunUntil(() => Text("Usb.Receive.Result") == "read OK", 5));
            Click("Usb.Disconnect");
            Assert.Equal("disconnected", Text("Usb.Disconnect.Result"));
            Assert.False(UsbSerial.IsConnected(com));
        }

        [Fact]
        public void L3_PrefabLoader_PreloadsEssentialsThenTheDemoLoadsImportsAndUnloadsTheTypedGroup()
        {
            Assert.Equal("Logo", PrefabLoader.Load(LibraryScene.ESSENTIAL).name);
            Assert.True(Player.Type(Find("Prefab.Group"), LibraryScene.GROUP));
            Click("Prefab.Load");
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
            // Two paths: each owns half of the progress.
            Assert.Matches(@"^load: 0 0 (0\.\d+ )+0\.5 (0\.\d+ )+1$", Text("Prefab.Loading"));

            Click("Prefab.Import");
            Assert.Equal("Panel(Clone): prefab " + LibraryScene.PANEL, Text("Prefab.Import.Result"));
            Assert.Equal(Find("Prefabs").transform, Find("Panel(Clone)").transform.parent);

            Click("Prefab.Unload");
            Assert.Equal("unload: 0 0 0.5 1", Text("Prefab.Unloading"));
            // Out of the cache: Load goes to Resources again.
            Player.AddResource(LibraryScene.PANEL, new GameObject("Panel2"));
            Assert.Equal("Panel2", PrefabLoader.Load(LibraryScene.PANEL).name);
        }

        [Fact]
        public void L4_DialogDemoAndPopupDemo_ShowAndDismissTheirDialogs()
        {
            foreach (string dialog in new[] { "Dialog", "Popup" })
            {
                Assert.Null(Find(dialog));
                Click(dialog + ".Show");
                Assert.Contains($"{dialog}.Text: \"{dialog} is shown\"", Player.Dump());
                Click(dialog + ".Dismiss");
                Assert.Null(Find(dialog));
            }
        }

        [Fact]
        public void L5_Display_AppliesTheFirstGuideForThePlatformThenGoesFullScreenAndResizes()
        {
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Click("Display.FullScreen");
            Assert.Equal((1280, 720, true), (Screen.width, Screen.height, Screen.fullScreen));
            Click("Display.Resize");
            Assert.Equal((1024, 768, true), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Contains("Display: screen 1024x768 full screen", Player.Dump());
        }

        [Fact]
        public void L6_JLog_LogsTheTaggedMessages()
        {
            Click("JLog");
            Assert.Equal("JLog: GameObject: hello library", Text("JLog.Result"));
        }

        [Fact]
        public void L7_AlphaAnimation_RunsToItsTargetAndStops()
        {
            AlphaAnimation fade = Get<AlphaAnimation>("Fade");
            Assert.True(Player.Click(Find("Fade.Play")));
            Assert.True(fade.isPlaying);
            Assert.True(Player.RunUntil(() => !fade.isPlaying, 2));
            Assert.Equal(0.2, Get<CanvasGroup>("Fade").alpha, 4);
        }

        [Fact]
        public void L7_EventColoursButtonEffectAndDropdownItem_FollowThePointer()
        {
            Image swatch = Get<Image>("Swatch"), effect = Get<Image>("Effect"), item = Get<Image>("Item");
            Click("Swatch");
            Same(UIDefine.COLOR_WARNING, swatch.color);
            Click("Effect");
            Same(UIDefine.COLOR_GRAY_200, swatch.color);
            Same(new Color(0.333f, 0.333f, 0.333f), effect.color);
            Click("Item");
            Same(new Color(0.267f, 0.267f, 0.267f), effect.color);
            Same(UIDefine.COLOR_INFO, item.color);
            Assert.Equal("clicked Item", Text("Item.Result"));
        }

        [Fact]
        public void L8_SlideToggle_SlidesOnWhenClicked()
        {
            SlideToggle slide = Get<SlideToggle>("Slide");
            bool raised = false;
            slide.onValueChanged.AddListener(value => raised = value);
            Click("Slide");
            Assert.True(Player.RunUntil(() => slide.isOn, 2));
            Player.Settle();
            Assert.True(raised);
            Assert.Equal(15, slide.handle.transform.localPosition.x, 3);
            Same(UIDefine.COLOR_INFO, Get<Image>("Slide").color);
            Same(Color.white, Get<Image>("Slide.Handle").color);
        }

        [Fact]
        public void L9_RoundImage_SetsTheValuesOfItsShippedShaderAndBuildsItsMesh()
        {
            CanvasRenderer renderer = Get<CanvasRenderer>("Round");
            Material m = renderer.GetMaterial();
            Assert.Equal(UIDefine.PATH_SHADER_UI_ROUNDIMAGE, m.shader.name);
            Assert.Equal((200f, 100f, 2f), (m.GetFloat("_Width"), m.GetFloat("_Height"), m.GetFloat("_OutlineThickness")));
            Assert.Equal("(50.00, 50.00, 50.00, 50.00)", m.GetVector("_Radius").ToString());
            Assert.Equal(Color.white, m.GetColor("_MainColor"));
            Assert.True(m.IsKeywordEnabled("OUTLINE_ON"));
            Assert.False(m.IsKeywordEnabled("SHADOW_ON"));
            Assert.Equal(4, renderer.vertices.Length);

            Click("Round.Shadow");
            Assert.True(renderer.GetMaterial().IsKeywordEnabled("SHADOW_ON"));
            Assert.Equal(1 / 3f, renderer.GetMaterial().GetFloat("_ShadowSoftness"));
            Assert.Equal(8, renderer.vertices.Length);

            string shader = File.ReadAllText(Directory.GetFiles(AppContext.BaseDirectory, "RoundImage.shader", SearchOption.AllDirectories).Single());
            foreach (string name in new[] { "_Width", "_Height", "_Radius", "_MainColor", "_Thickness", "_Softness", "SHADOW_ON", "_ShadowColor",
                "_ShadowSoftness", "OUTLINE_ON", "_OutlineColor", "_OutlineThickness" })
                Assert.Contains(name, shader);
        }

        [Fact]
        public void L10_SetMatchParent_FillsTheParentAtAnySize()
        {
            Click("Frame.Match");
            RectTransform fill = (RectTransform)Find("Frame.Fill").transform;
            Assert.Equal(new Vector2(300, 200), fill.rect.size);
            Assert.Equal(Vector2.zero, fill.anchoredPosition);
            Assert.Equal("(1.00, 1.00, 1.00)", fill.localScale.ToString());
            ((RectTransform)Find("Frame").transform).sizeDelta = new Vector2(500, 100);
            Assert.Equal(new Vector2(500, 100), fill.rect.size);
        }

        [Fact]
        public void L11_ScrollSnapExamples_SpinExpandMarkAndRotate()
        {
            // Each spin adds 2500 to 4999 upward to each slot.
            SimpleScrollSnap[] slots = { Get<SimpleScrollSnap>("Slot1"), Get<SimpleScrollSnap>("Slot2") };
            Click("Slots.Spin");
            float[] first = slots.Select(s => s.Velocity.y).ToArray();
            Click("Slots.Spin");
            for (int i = 0; i < slots.Length; i++)
            {
                Assert.Equal(0, slots[i].Velocity.x);
                Assert.InRange(first[i], 2500, 4999);
                Assert.InRange(slots[i].Velocity.y - first[i], 2500, 4999);
            }

            Click("Info.Expand");
            Assert.True(Get<Animator>("Info").GetBool("expanded"));
            Click("Info.Expand");
            Assert.False(Get<Animator>("Info").GetBool("expanded"));

            Text[] labels = Enumerable.Range(0, 4).Select(i => Get<Text>("File." + i)).ToArray();
            Same(UIDefine.COLOR_GRAY_150, labels[0].color);
            Click("File.Check");
            Assert.All(labels, label => Same(Color.white, label.color));
            Click("File.Check");
            Assert.All(labels, label => Same(Color.black, label.color));

            Transform rotator = Find("Rotator").transform;
            float before = rotator.localEulerAngles.y;
            Player.Run(0.5f);
            Assert.InRange((rotator.localEulerAngles.y - before + 360) % 360, 30, 60);
            Assert.Equal((0f, 0f), (rotator.localEulerAngles.x, rotator.localEulerAngles.z));
        }
    }

    // The rules the library's jobs rest on.
    public class LibraryRuleTests : LibraryTest
    {
        private static GameObject Prefab(string path)
        {
            GameObject prefab = new GameObject(path);
            Player.AddResource(path, prefab);
            return prefab;
        }

        private static void StartLoader(string key, string[] group, params string[] essential)
        {
            GameObject root = Root();
            LibraryScene.Loader(root, key, group, essential);
            root.SetActive(true);
            Player.Frame();
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
        }

        private static void LoadGroup(string key)
        {
            Assert.True(PrefabLoader.LoadGroupAsync(key));
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
        }

        [Fact]
        public void PrefabLoader_ReportsProgressInEqualSlicesSkippingEmptyAndCachedPaths()
        {
            Prefab("T/Progress/A");
            Prefab("T/Progress/B");
            StartLoader("Progress", new[] { "T/Progress/A", "", "T/Progress/A", "T/Progress/B" });
            List<float> progress = new List<float>();
            PrefabLoader.onLoadProgress.AddListener(progress.Add);
            LoadGroup("Progress");
            Assert.Equal(0, progress.First());
            Assert.Equal(1, progress.Last());
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains(progress, p => p > 0 && p < 0.25f);
            Assert.Contains(progress, p => p > 0.75f && p < 1);
            Assert.DoesNotContain(progress, p => p > 0.25f && p < 0.75f);
        }

        [Fact]
        public void PrefabLoader_RefusesWithoutLoaderWhileBusyAndForEssentialLoadingOrUnknownGroups()
        {
            Prefab("T/Refuse/A");
            Assert.False(PrefabLoader.LoadGroupAsync("Refuse"));
            StartLoader("Refuse", new[] { "T/Refuse/A" });
            Assert.False(PrefabLoader.LoadGroupAsync("Unknown"));
            Assert.True(PrefabLoader.LoadGroupAsync("Refuse"));
            Assert.False(PrefabLoader.LoadGroupAsync("Refuse"));
            Assert.False(PrefabLoader.UnloadGruopAsync("Refuse"));
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
            Assert.False(PrefabLoader.UnloadGruopAsync("Essential"));
            Assert.False(PrefabLoader.UnloadGruopAsync("Unknown"));
            Assert.True(PrefabLoader.UnloadGruopAsync("Refuse"));
            Assert.False(PrefabLoader.UnloadGruopAsync("Refuse"));
        }

        [Fact]
        public void PrefabLoader_LoadsFromTheEssentialThenTheGeneralCacheThenResourcesAndRetriesFailedPaths()
        {
            GameObject essential = Prefab("T/Cache/Essential"), sync = Prefab("T/Cache/Sync");
            Prefab("T/Cache/A");
            StartLoader("Cache", new[] { "T/Cache/A", "T/Cache/Late" }, "T/Cache/Essential");
            Assert.Same(sync, PrefabLoader.Load("T/Cache/Sync"));
            // Other assets at those paths now: the caches answer.
            Player.AddResource("T/Cache/Essential", new GameObject("Other"));
            Player.AddResource("T/Cache/Sync", new GameObject("Other"));
            Assert.Same(essential, PrefabLoader.Load("T/Cache/Essential"));
            Assert.Same(sync, PrefabLoader.Load("T/Cache/Sync"));
            Assert.True(PrefabLoader.Unload("T/Cache/Sync"));
            Assert.False(PrefabLoader.Unload("T/Cache/None"));

            LoadGroup("Cache");
            GameObject late = Prefab("T/Cache/Late");
            LoadGroup("Cache");
            Player.AddResource("T/Cache/Late", new GameObject("Other"));
            Assert.Same(late, PrefabLoader.Load("T/Cache/Late"));
        }

        [Fact]
        public void JLog_DropsTheTagWithoutObjectSkipsEmptyMessagesAndStillLogsALineForNone()
        {
            Assert.Equal("JLog: ab" + Environment.NewLine, LibraryScene.Logged(() => JLog.Debug(null, false, "a", "", null, "b")));
            Assert.Equal(Environment.NewLine, LibraryScene.Logged(() => JLog.Debug(this, true)));
        }

        [Fact]
        public void ColorAnimation_AddsEventColoursToAnExistingEntryAndTheLastColourWins()
        {
            GameObject root = Root();
            Image image = Scene.Add<Image>("Events", root);
            EventTrigger trigger = image.gameObject.AddComponent<EventTrigger>();
            bool existing = false;
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.callback.AddListener(data => existing = true);
            trigger.triggers.Add(entry);
            Color red = new Color(1, 0, 0), blue = new Color(0, 0, 1);
            ColorAnimation animation = image.gameObject.AddComponent<ColorAnimation>().Set("_eventInfos", new[]
                { LibraryScene.Info(EventTriggerType.PointerClick, red), LibraryScene.Info(EventTriggerType.PointerClick, blue) });
            root.SetActive(true);
            Player.Frame();
            Assert.True(Player.Click(image.gameObject));
            Assert.True(Player.RunUntil(() => !animation.isPlaying, 2));
            Assert.True(existing);
            Assert.Single(trigger.triggers);
            Same(blue, image.color);
        }

        [Fact]
        public void ColorAnimation_BlendsEachChannelAlphaIncluded()
        {
            Image image = Scene.Add<Image>("Blend", null);
            ColorAnimation animation = image.gameObject.AddComponent<ColorAnimation>();
            Player.Frame();
            animation.Play(new Color(0, 0.5f, 1, 0.5f), 10);
            Player.Run(0.3f);
            Color c = image.color;
            Assert.InRange(c.r, 0.001f, 0.999f);
            Assert.Equal(1 - c.r, 2 * (1 - c.g), 4);
            Assert.Equal(1, c.b);
            Assert.Equal(c.g, c.a, 4);
        }

        [Fact]
        public void SlideToggle_PlacesTheHandleByWidthOffsetPivotAndReverse()
        {
            GameObject root = Root();
            SlideToggle plain = LibraryScene.Slide("Plain", root), reversed = LibraryScene.Slide("Reversed", root).Set("_reverse", true);
            ((RectTransform)reversed.handle.transform).pivot = new Vector2(0, 0.5f);
            root.SetActive(true);
            Player.Frame();
            // 60 wide, handle 26, offset 2: 15 from the centre; a pivot at the handle's left moves it by -13.
            Assert.Equal((-15f, 2f), (plain.handle.transform.localPosition.x, reversed.handle.transform.localPosition.x));
            plain.isOn = reversed.isOn = true;
            Assert.Equal((15f, -28f), (plain.handle.transform.localPosition.x, reversed.handle.transform.localPosition.x));
        }

        [Fact]
        public void RoundImage_TakesTheRadiusFromRatioOrValuesOnTheChosenCornersShrunkToFit()
        {
            RoundImage image = Scene.Add<RoundImage>("Round", null);
            image.rectTransform.sizeDelta = new Vector2(200, 100);
            Func<string> radius = () =>
            {
                Player.Frame();
                return image.canvasRenderer.GetMaterial().GetVector("_Radius").ToString();
            };
            image.corner = RoundImage.Corner.XZ;
            Assert.Equal("(50.00, 0.00, 50.00, 0.00)", radius());
            image.ratio = 0.2f;
            Assert.Equal("(20.00, 0.00, 20.00, 0.00)", radius());
            image.useRatio = false;
            image.radius = new Vector4(80, 80, 80, 80);
            image.corner = RoundImage.Corner.XYZW;
            // Relative: two corners of 80 on a side of 100 scale by 100 / 160.
            Assert.Equal("(50.00, 50.00, 50.00, 50.00)", radius());
            image.relative = false;
            Assert.Equal("(80.00, 80.00, 80.00, 80.00)", radius());
        }
    }
}
