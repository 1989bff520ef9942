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
    /// <summary>Library statics (loader flags and listeners, screen) reset for each test.</summary>
    public abstract class LibraryTest : SceneTest
    {
        /// <summary>
        /// Runs after SceneTest's constructor, so the scene is already empty. The loader's statics
        /// outlive scenes, so a busy flag or listener left by an earlier test would refuse group
        /// loads or record extra progress values here.
        /// </summary>
        protected LibraryTest()
        {
            PrefabLoader.isLoaderBusy = PrefabLoader.isUnloaderBusy = false;
            PrefabLoader.onLoadProgress.RemoveAllListeners();
            PrefabLoader.onUnloadProgress.RemoveAllListeners();
            // Puts the resolution back to 1920x1080 windowed. The display test relies on the scene
            // changing this value, and it restores the value again at its end.
            Screen.SetResolution(1920, 1080, false);
        }

        /// <summary>
        /// GameObject.Find only sees active objects and returns null otherwise, so Get and Text
        /// throw on a missing or hidden name rather than failing an assertion.
        /// </summary>
        protected static GameObject Find(string name) => GameObject.Find(name);
        protected static T Get<T>(string name) => Find(name).GetComponent<T>();
        protected static string Text(string name) => Get<TMP_Text>(name).text;

        /// <summary>
        /// The name is passed as the assertion message so a refused click says which button it was.
        /// Settling afterwards lets whatever the click started take effect before the caller reads
        /// results.
        /// </summary>
        protected static void Click(string name)
        {
            Assert.True(Player.Click(Find(name)), name);
            Player.Settle();
        }

        /// <summary>
        /// Compares the formatted strings instead of Color equality, so colours that round to the
        /// same printed digits count as equal. This lets literals such as 0.333f match an animated
        /// colour.
        /// </summary>
        protected static void Same(Color expected, Color actual) => Assert.Equal(expected.ToString(), actual.ToString());

        protected static void Reaches(Color expected, Graphic graphic)
        {
            // The wait's outcome is ignored on purpose. After the limit of 2 passes, Same still
            // runs and reports both colours when the target was not reached.
            Player.RunUntil(() => graphic.color.ToString() == expected.ToString(), 2);
            Same(expected, graphic.color);
        }

        /// <summary>
        /// Returned inactive so components can be added and private fields set before the object
        /// wakes; callers activate the root once everything is configured.
        /// </summary>
        protected static GameObject Root()
        {
            GameObject root = new GameObject("Root");
            root.SetActive(false);
            return root;
        }
    }

    // The library's parts but Bluetooth, through the library scene, as typed input drives it (under stubs/usb-ports).
    public class LibraryJobTests : LibraryTest
    {
        /// <summary>
        /// Each job test starts from the whole library scene, built after the base constructors
        /// have reset the scene and statics.
        /// </summary>
        public LibraryJobTests()
        {
            LibraryScene.Build();
            Player.Settle();
        }

        [Fact]
        public void UsbSerial_ScansConnectsByComNameWritesReceivesAndDisconnects()
        {
            string device = ToolScene.ports[0].DevicePath, com = ToolScene.ports[0].ComName;
            Click("Usb.Scan");
            // The scan result arrives over later frames, so the text is polled with a limit
            // instead of read straight after the click.
            Assert.True(Player.RunUntil(() => Text("Usb.Scan.Result") == "scanning: " + device, 5));
            Click("Usb.Connect");
            // The result text and UsbSerial's own connection state are paired in one tuple so a
            // failure shows both.
            Assert.Equal(("connected " + com, true), (Text("Usb.Connect.Result"), UsbSerial.IsConnected(com)));
            Click("Usb.Write");
            Click("Usb.Receive");
            Assert.True(Player.RunUntil(() => Text("Usb.Receive.Result") == "read OK", 5));
            Click("Usb.Disconnect");
            Assert.Equal(("disconnected", false), (Text("Usb.Disconnect.Result"), UsbSerial.IsConnected(com)));
        }

        [Fact]
        public void UsbSerial_APortClosedUnderItIsDroppedOnDisconnectAndConnectsAgain()
        {
            string com = ToolScene.ports[0].ComName;
            Assert.True(UsbSerial.Connect(com));
            UsbSerial.GetPort(com).Close(); // as when the adapter is pulled out
            // Disconnecting a port that was already closed returns false, yet the entry is still
            // dropped. The next Connect succeeds, and disconnecting that fresh connection returns
            // true.
            Assert.False(UsbSerial.Disconnect(com));
            Assert.True(UsbSerial.Connect(com));
            Assert.True(UsbSerial.Disconnect(com));
        }

        [Fact]
        public void PrefabLoader_PreloadsThenTheDemoLoadsAndUnloadsTheTypedGroupAndImports()
        {
            // The essential path answers synchronously before any group has been loaded.
            Assert.Equal("Logo", PrefabLoader.Load(LibraryScene.ESSENTIAL).name);
            Player.Type(Find("Prefab.Group"), LibraryScene.GROUP);
            Click("Prefab.Load");
            // Group loading spans frames, and the progress text is complete only once isLoaderBusy
            // clears. The pattern below expects fractions climbing to exactly 0.5 and then to 1.
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
            // Two paths: each owns half of the progress.
            Assert.Matches(@"^load: 0 0 (0\.\d+ )+0\.5 (0\.\d+ )+1$", Text("Prefab.Loading"));

            // Import instantiates the loaded panel, so the clone carries the (Clone) suffix and
            // its own text names the panel's path.
            Click("Prefab.Import");
            Assert.Equal(("Panel(Clone)", "prefab " + LibraryScene.PANEL), (Text("Prefab.Import.Result"), Text("Panel(Clone)")));

            Click("Prefab.Unload");
            Assert.True(Player.RunUntil(() => !PrefabLoader.isUnloaderBusy, 5));
            // Unloading reports no intermediate fractions, only 0, 0, then a half per path.
            Assert.Equal("unload: 0 0 0.5 1", Text("Prefab.Unloading"));
            // Out of the cache: Load goes to Resources again.
            Player.AddResource(LibraryScene.PANEL, new GameObject("Panel2"));
            Assert.Equal("Panel2", PrefabLoader.Load(LibraryScene.PANEL).name);
        }

        [Fact]
        public void DialogDemoAndPopupDemo_ShowAndDismissTheirDialogs()
        {
            // Both demos follow one naming scheme. Show must put its text into the player's dump,
            // and Dismiss must leave no active object under the dialog's name.
            foreach (string dialog in new[] { "Dialog", "Popup" })
            {
                Click(dialog + ".Show");
                Assert.Contains($"{dialog}.Text: \"{dialog} is shown\"", Player.Dump());
                Click(dialog + ".Dismiss");
                Assert.Null(Find(dialog));
            }
        }

        [Fact]
        public void Display_AppliesTheFirstGuideForThePlatformThenGoesFullScreenAndResizes()
        {
            // Before any click, the scene has already replaced the base constructor's 1920x1080
            // with 1280x720 windowed.
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Click("Display.FullScreen");
            Assert.Equal((1280, 720, true), (Screen.width, Screen.height, Screen.fullScreen));
            Click("Display.Resize");
            Assert.Equal((1024, 768, true), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Contains("Display: screen 1024x768 full screen", Player.Dump());
            // Restored here as well as in the base constructor, so the changed resolution does not
            // outlast this test.
            Screen.SetResolution(1920, 1080, false);
        }

        [Fact]
        public void JLog_LogsTheTaggedMessages()
        {
            Click("JLog");
            Assert.Equal("JLog: GameObject: hello library", Text("JLog.Result"));
        }

        [Fact]
        public void AlphaAnimation_RunsToItsTargetAndStops()
        {
            AlphaAnimation fade = Get<AlphaAnimation>("Fade");
            // Player.Click is called directly instead of the Click helper, so isPlaying is read
            // before any settling while the fade is still running.
            Assert.True(Player.Click(Find("Fade.Play")) && fade.isPlaying);
            Assert.True(Player.RunUntil(() => !fade.isPlaying, 2));
            // Once playing stops, the group's alpha must equal 0.2 to four decimal places.
            Assert.Equal(0.2, Get<CanvasGroup>("Fade").alpha, 4);
        }

        [Fact]
        public void EventColoursButtonEffectAndDropdownItem_FollowThePointer()
        {
            // The three images interact. Clicking Effect also turns the swatch grey, and clicking
            // Item moves the effect to a second grey while the item itself shows the info colour.
            Image swatch = Get<Image>("Swatch"), effect = Get<Image>("Effect"), item = Get<Image>("Item");
            Click("Swatch");
            Reaches(UIDefine.COLOR_WARNING, swatch);
            Click("Effect");
            Reaches(UIDefine.COLOR_GRAY_200, swatch);
            Reaches(new Color(0.333f, 0.333f, 0.333f), effect);
            Click("Item");
            Reaches(new Color(0.267f, 0.267f, 0.267f), effect);
            // Same rather than Reaches: the item's colour must already be in place after the
            // click's settle, with no further waiting.
            Same(UIDefine.COLOR_INFO, item.color);
            Assert.Equal("clicked Item", Text("Item.Result"));
        }

        [Fact]
        public void SlideToggle_SlidesOnWhenClicked()
        {
            SlideToggle slide = Get<SlideToggle>("Slide");
            bool raised = false;
            // The listener keeps the last value raised, so true afterwards means onValueChanged
            // fired with true.
            slide.onValueChanged.AddListener(value => raised = value);
            Click("Slide");
            Assert.True(Player.RunUntil(() => slide.isOn, 2));
            Assert.True(raised);
            // 15 is the on position for this scene's toggle; the rule test further down derives
            // the same figure from width, handle size and offset.
            Assert.Equal(15, slide.handle.transform.localPosition.x, 3);
            Reaches(UIDefine.COLOR_INFO, Get<Image>("Slide"));
        }

        [Fact]
        public void RoundImage_SetsItsShippedShadersValuesAndBuildsItsMesh()
        {
            CanvasRenderer renderer = Get<CanvasRenderer>("Round");
            // The checks read the material held by the canvas renderer, which is what gets drawn,
            // rather than fields on the component.
            Material m = renderer.GetMaterial();
            Assert.Equal(UIDefine.PATH_SHADER_UI_ROUNDIMAGE, m.shader.name);
            Assert.Equal((200f, 100f, 2f), (m.GetFloat("_Width"), m.GetFloat("_Height"), m.GetFloat("_OutlineThickness")));
            Assert.Equal("(50.00, 50.00, 50.00, 50.00)", m.GetVector("_Radius").ToString());
            Assert.Equal(Color.white, m.GetColor("_MainColor"));
            // Without a shadow the mesh has four vertices. Turning the shadow on enables the
            // keyword, sets softness to one third and doubles the vertices to eight.
            Assert.Equal((true, false, 4), (m.IsKeywordEnabled("OUTLINE_ON"), m.IsKeywordEnabled("SHADOW_ON"), renderer.vertices.Length));

            Click("Round.Shadow");
            Assert.Equal((true, 1 / 3f, 8), (m.IsKeywordEnabled("SHADOW_ON"), m.GetFloat("_ShadowSoftness"), renderer.vertices.Length));

            // Single throws unless exactly one RoundImage.shader lies under the output directory.
            // Each property and keyword name the material uses must appear in that shader's text.
            string shader = File.ReadAllText(Directory.GetFiles(AppContext.BaseDirectory, "RoundImage.shader", SearchOption.AllDirectories).Single());
            foreach (string name in "_Width _Height _Radius _MainColor _Thickness _Softness SHADOW_ON _ShadowColor _ShadowSoftness OUTLINE_ON _OutlineColor _OutlineThickness".Split(' '))
                Assert.Contains(name, shader);
        }

        [Fact]
        public void SetMatchParent_FillsTheParent()
        {
            // After the click, the fill must have a 300x200 size, a zero anchored offset and unit
            // scale.
            Click("Frame.Match");
            RectTransform fill = (RectTransform)Find("Frame.Fill").transform;
            Assert.Equal((new Vector2(300, 200), Vector2.zero), (fill.rect.size, fill.anchoredPosition));
            Assert.Equal("(1.00, 1.00, 1.00)", fill.localScale.ToString());
        }

        [Fact]
        public void ScrollSnapExamples_SpinExpandMarkAndRotate()
        {
            // Each spin adds 2500 to 4999 upward to each slot.
            SimpleScrollSnap[] slots = { Get<SimpleScrollSnap>("Slot1"), Get<SimpleScrollSnap>("Slot2") };
            // Velocity is sampled after one spin and again after a second. The difference checks
            // that a spin adds to the current velocity instead of replacing it.
            Click("Slots.Spin");
            float[] first = slots.Select(s => s.Velocity.y).ToArray();
            Click("Slots.Spin");
            for (int i = 0; i < slots.Length; i++)
            {
                // The spin must push along y only.
                Assert.Equal(0, slots[i].Velocity.x);
                Assert.InRange(first[i], 2500, 4999);
                Assert.InRange(slots[i].Velocity.y - first[i], 2500, 4999);
            }

            Click("Info.Expand");
            // Expanding is checked through the animator's bool parameter, not through the played
            // animation.
            Assert.True(Get<Animator>("Info").GetBool("expanded"));

            // The first label starts at grey 150. One check click turns every label white, and a
            // second turns them all black.
            Text[] labels = Enumerable.Range(0, 4).Select(i => Get<Text>("File." + i)).ToArray();
            Same(UIDefine.COLOR_GRAY_150, labels[0].color);
            Click("File.Check");
            Assert.All(labels, label => Same(Color.white, label.color));
            Click("File.Check");
            Assert.All(labels, label => Same(Color.black, label.color));

            // About its own up axis.
            Transform rotator = Find("Rotator").transform;
            float before = rotator.localEulerAngles.y;
            // The difference is wrapped into 0 to 360 so crossing 360 degrees still counts; the
            // wait ends once the rotator has turned at least 45 degrees, while x and z must stay
            // at zero.
            Assert.True(Player.RunUntil(() => (rotator.localEulerAngles.y - before + 360) % 360 >= 45, 2));
            Assert.Equal((0f, 0f), (rotator.localEulerAngles.x, rotator.localEulerAngles.z));
        }
    }

    // The rules the library's jobs rest on.
    public class LibraryRuleTests : LibraryTest
    {
        /// <summary>
        /// Registers the new object as the resource at that path and returns it, so tests can check
        /// by reference that Load hands back this very object.
        /// </summary>
        private static GameObject Prefab(string path)
        {
            GameObject prefab = new GameObject(path);
            Player.AddResource(path, prefab);
            return prefab;
        }

        /// <summary>
        /// Group and essential paths are set on the inactive root before the loader wakes.
        /// Activation, one frame and a wait on the busy flag then let the essential preload finish.
        /// </summary>
        private static void StartLoader(string key, string[] group, params string[] essential)
        {
            GameObject root = Root();
            LibraryScene.Loader(root, key, group, essential);
            root.SetActive(true);
            Player.Frame();
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
        }

        /// <summary>
        /// Asserts that the group load was accepted and waits for it to end.
        /// </summary>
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
            // Four entries, but only two real loads: the empty path is skipped, and so is the
            // second A once it is cached. Each entry still owns a quarter, so values appear in (0,
            // 0.25) for A and (0.75, 1) for B, and none between 0.25 and 0.75.
            StartLoader("Progress", new[] { "T/Progress/A", "", "T/Progress/A", "T/Progress/B" });
            List<float> progress = new List<float>();
            // The listener is added after StartLoader, so only this group load's progress is
            // recorded.
            PrefabLoader.onLoadProgress.AddListener(progress.Add);
            LoadGroup("Progress");
            Assert.Equal(new[] { 0f, 1f }, new[] { progress[0], progress.Last() });
            // Progress must never go backwards.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains(progress, p => p > 0 && p < 0.25f);
            Assert.Contains(progress, p => p > 0.75f && p < 1);
            Assert.DoesNotContain(progress, p => p > 0.25f && p < 0.75f);
        }

        [Fact]
        public void PrefabLoader_RefusesWithoutLoaderWhenBusyAndForEssentialLoadingOrUnknownGroups()
        {
            Prefab("T/Refuse/A");
            // Load is refused before any loader exists, for an unconfigured group and while a load
            // is running. Unload is refused while loading. After the load ends, unload is refused
            // for Essential and unknown names, accepted once, then refused when repeated straight
            // away.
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
        public void PrefabLoader_LoadsFromEssentialThenGeneralCacheThenResourcesAndRetriesFailures()
        {
            // Sync is in no group, so its first Load goes to Resources. The cache then keeps
            // answering with that object after other assets are registered at the same paths.
            GameObject essential = Prefab("T/Cache/Essential"), sync = Prefab("T/Cache/Sync");
            Prefab("T/Cache/A");
            StartLoader("Cache", new[] { "T/Cache/A", "T/Cache/Late" }, "T/Cache/Essential");
            Assert.Same(sync, PrefabLoader.Load("T/Cache/Sync"));
            // Other assets there now: the caches answer.
            Player.AddResource("T/Cache/Essential", new GameObject("Other"));
            Player.AddResource("T/Cache/Sync", new GameObject("Other"));
            Assert.Same(essential, PrefabLoader.Load("T/Cache/Essential"));
            Assert.Same(sync, PrefabLoader.Load("T/Cache/Sync"));
            // Unload succeeds only for a cached path. Afterwards Load reaches Resources again and
            // returns the newly registered Other.
            Assert.True(PrefabLoader.Unload("T/Cache/Sync") && !PrefabLoader.Unload("T/Cache/None"));
            Assert.Equal("Other", PrefabLoader.Load("T/Cache/Sync").name);

            // Loaded at once while the group waits on it: the group load still ends.
            Assert.True(PrefabLoader.LoadGroupAsync("Cache"));
            PrefabLoader.Load("T/Cache/A");
            Assert.True(Player.RunUntil(() => !PrefabLoader.isLoaderBusy, 5));
            // Late had no resource during the first group load, so it was not loaded. Once it is
            // registered, a second group load picks it up, and the cache then answers over the
            // later Other.
            GameObject late = Prefab("T/Cache/Late");
            LoadGroup("Cache");
            Player.AddResource("T/Cache/Late", new GameObject("Other"));
            Assert.Same(late, PrefabLoader.Load("T/Cache/Late"));
        }

        [Fact]
        public void JLog_DropsTagWithoutObjectSkipsEmptyMessagesAndLogsALineForNone()
        {
            // With a null object only the tag prefix is written. Empty and null messages add
            // nothing, so a and b join with no separator, and a call with no messages still writes
            // a bare newline.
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
            trigger.triggers.Add(new EventTrigger.Entry());
            trigger.triggers[0].callback.AddListener(data => existing = true);
            // The infos go into the private field while the root is inactive, so they are present
            // when the component wakes and hooks the trigger.
            ColorAnimation animation = image.gameObject.AddComponent<ColorAnimation>().Set("_eventInfos", new[]
                { LibraryScene.Info(EventTriggerType.PointerClick, Color.black), LibraryScene.Info(EventTriggerType.PointerClick, UIDefine.COLOR_INFO) });
            root.SetActive(true);
            Player.Frame();
            Assert.True(Player.Click(image.gameObject));
            Assert.True(Player.RunUntil(() => !animation.isPlaying, 2));
            // The colours were added to the existing entry rather than to new ones: the count
            // stays one and its own listener still fired. Of the two click infos, the later colour
            // is the one the image ends on.
            Assert.True(existing && trigger.triggers.Count == 1);
            Same(UIDefine.COLOR_INFO, image.color);
        }

        [Fact]
        public void ColorAnimation_BlendsEachChannelAlphaIncluded()
        {
            Image image = Scene.Add<Image>("Blend", null);
            ColorAnimation animation = image.gameObject.AddComponent<ColorAnimation>();
            Player.Frame();
            // Starting from white: r heads to 0, g to 0.5, b stays 1 and a heads to 0.5. With
            // linear blending, g and a fall half as far as r, so 1 - r = 2(1 - g), and g equals a.
            // Sampling once r is below 0.95 but not under 0.5 catches the blend midway.
            animation.Play(new Color(0, 0.5f, 1, 0.5f), 10);
            Assert.True(Player.RunUntil(() => image.color.r < 0.95f, 2));
            Color c = image.color;
            Assert.InRange(c.r, 0.5f, 0.95f);
            Assert.Equal(1 - c.r, 2 * (1 - c.g), 4);
            Assert.Equal(1, c.b);
            Assert.Equal(c.g, c.a, 4);
        }

        [Fact]
        public void SlideToggle_PlacesTheHandleByWidthOffsetPivotAndReverse()
        {
            GameObject root = Root();
            SlideToggle plain = Scene.Slide("Plain", root), reversed = Scene.Slide("Reversed", root).Set("_reverse", true);
            ((RectTransform)reversed.handle.transform).pivot = new Vector2(0, 0.5f);
            root.SetActive(true);
            Player.Frame();
            Func<float[]> x = () => new[] { plain.handle.transform.localPosition.x, reversed.handle.transform.localPosition.x };
            // 60 wide, handle 26, offset 2: 15 from the centre; a pivot at the handle's left moves it by -13.
            Assert.Equal(new[] { -15f, 2f }, x());
            // Off, plain sits at -15, and reversed sits on the on side at 15, shifted by -13 for
            // the pivot to 2. On, plain moves to 15 and reversed to -15 - 13 = -28.
            plain.isOn = reversed.isOn = true;
            Assert.Equal(new[] { 15f, -28f }, x());
        }

        [Fact]
        public void RoundImage_TakesRadiusFromRatioOrValuesOnChosenCornersShrunkToFit()
        {
            RoundImage image = Scene.Add<RoundImage>("Round", null);
            image.rectTransform.sizeDelta = new Vector2(200, 100);
            Func<string> radius = () =>
            {
                // A frame is run before each read so the component has written the material for
                // the latest settings.
                Player.Frame();
                return image.canvasRenderer.GetMaterial().GetVector("_Radius").ToString();
            };
            image.corner = RoundImage.Corner.XZ;
            // On the 200x100 rect, ratio 0.2 gives 20 = 0.2 x the 100 side, and the default gives
            // 50. The XZ corners take the radius and the other two stay at zero.
            Assert.Equal("(50.00, 0.00, 50.00, 0.00)", radius());
            image.ratio = 0.2f;
            Assert.Equal("(20.00, 0.00, 20.00, 0.00)", radius());
            image.useRatio = false;
            image.radius = new Vector4(80, 80, 80, 80);
            image.corner = RoundImage.Corner.XYZW;
            // Relative: two corners of 80 on a side of 100 scale by 100 / 160.
            Assert.Equal("(50.00, 50.00, 50.00, 50.00)", radius());
            image.relative = false;
            // Not relative: the values pass through as set even though 80 + 80 exceeds the 100
            // side.
            Assert.Equal("(80.00, 80.00, 80.00, 80.00)", radius());
        }
    }
}
