/*
 * Assembles the library example on one canvas, which stays inactive while it is built and is
 * activated at the end. Build first plugs a module into a USB port and adds the port to ToolScene,
 * routes Player descriptions through Scene.Describe, and registers text objects as the prefabs at
 * the three paths. Each section then creates objects with Scene helpers, fills private serialized
 * fields by name through Set, and wires buttons to lambdas. Job pairs a button with a result text
 * that shows what its lambda returns. Loader and Guides build instances of the nonpublic nested
 * types of PrefabLoader and Display by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DanielLochner.Assets.SimpleScrollSnap;
using DormeTix.Unity.Engine;
using DormeTix.Unity.Engine.IO;
using DormeTix.Unity.Engine.UI;
using Galbetro.Tool.UI;
using StandIn;
using StandIn.Devices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The library's example: a short example of each part on one canvas; a part with no UI of its own gets a button
    /// NAME calling it and a text NAME.Result. A Shenzhen module is plugged in first and a few prefabs registered.
    /// </summary>
    public static class LibraryScene
    {
        /// <summary>
        /// GROUP is the key of the loader group that holds PANEL and ITEM; ESSENTIAL is passed as
        /// the essential path.
        /// </summary>
        public const string ESSENTIAL = "Library/Logo", PANEL = "Library/Menu/Panel", ITEM = "Library/Menu/Item", GROUP = "Menu";

        public static GameObject Build()
        {
            // The ComName of this port is the COM name that every UsbSerial job below uses.
            UsbPort usb = UsbPort.Plug(BluetoothModule.Create("shenzhen"));
            ToolScene.ports.Add(usb);
            Player.describe = Scene.Describe;
            foreach (string path in new[] { ESSENTIAL, PANEL, ITEM })
                Player.AddResource(path, Scene.Text(Path.GetFileName(path), null, "prefab " + path).gameObject);

            GameObject canvas = new GameObject("Canvas");
            // Stays inactive while the scene is assembled and is activated just before Build
            // returns.
            canvas.SetActive(false);

            // UsbSerial: scan, connect by COM name, write AT, receive, disconnect.
            GameObject serial = Scene.Object("UsbSerial", canvas, typeof(UsbSerial));
            string com = usb.ComName;
            // On success the job returns null, so the text written by the onScanStarted and
            // onDiscover listeners stays; on failure it shows "no UsbSerial".
            TMP_Text scan = Job("Usb.Scan", serial, () => UsbSerial.StartScan() ? null : "no UsbSerial");
            UsbSerial.onScanStarted.AddListener(() => scan.text = "scanning:");
            UsbSerial.onDiscover.AddListener(port => scan.text += " " + port);
            Job("Usb.Connect", serial, () => UsbSerial.Connect(com) ? "connected " + com : "not connected");
            Job("Usb.Write", serial, () => UsbSerial.Write(com, Encoding.ASCII.GetBytes("AT\r\n")) ? "wrote AT" : "not written");
            TMP_Text reply = Job("Usb.Receive", serial, () => { UsbSerial.StartReceiver(UsbSerial.GetPort(com)); return "receiving"; });
            // The first read replaces "receiving" with "read " and later reads append without a
            // separator, each trimmed of whitespace, e.g. "receiving" and then the bytes "OK\r\n"
            // give "read OK", and a second "OK" gives "read OKOK".
            UsbSerial.onRead.AddListener((port, bytes) => reply.text = (reply.text.StartsWith("read ") ? reply.text : "read ") + Encoding.ASCII.GetString(bytes).Trim());
            Job("Usb.Disconnect", serial, () => UsbSerial.Disconnect(com) ? "disconnected" : "not connected");

            // PrefabLoader: essential preload; the demo loads and unloads the typed group (progress shown); Import.
            GameObject prefabs = Scene.Object("Prefabs", canvas);
            // Registers a loader that maps GROUP to PANEL and ITEM and takes ESSENTIAL as its
            // essential path.
            Loader(prefabs, GROUP, new[] { PANEL, ITEM }, ESSENTIAL);
            Scene.Add<PrefabLoaderDemo>("PrefabLoaderDemo", prefabs)
                .Set("_pathInputField", Scene.Add<InputField>("Prefab.Group", prefabs))
                .Set("_loadButton", Scene.Button("Prefab.Load", prefabs, "Load"))
                .Set("_unloadButton", Scene.Button("Prefab.Unload", prefabs, "Unload"));
            TMP_Text loading = Scene.Text("Prefab.Loading", prefabs), unloading = Scene.Text("Prefab.Unloading", prefabs);
            PrefabLoader.onLoadProgress.AddListener(p => Progress(loading, "load:", p));
            PrefabLoader.onUnloadProgress.AddListener(p => Progress(unloading, "unload:", p));
            // The ?. yields null when no component comes back, so the result text is left as it
            // was.
            Job("Prefab.Import", prefabs, () => PrefabLoader.ImportAndGetComponent<TMP_Text>(PANEL, prefabs.transform)?.name);

            // DialogDemo and PopupDemo
            Dialog<DialogDemo>(canvas, "Dialog", "_button1", "_button2", "_base");
            // show, dismiss and dialog take the field names that each demo uses for the same three
            // parts.
            Dialog<PopupDemo>(canvas, "Popup", "_showButton", "_dismissButton", "_dialog");

            // Display: the first guide for this platform applies.
            GameObject display = Scene.Object("Display", canvas);
            // Each tuple holds the platform, width, height and full-screen flag, in that order.
            display.AddComponent<Display>().Set("m_Guide", Guides(
                (RuntimePlatform.WindowsPlayer, 1920, 1080, true), (RuntimePlatform.LinuxPlayer, 1280, 720, false), (RuntimePlatform.LinuxPlayer, 800, 600, true)));
            Job("Display.Resize", display, () => { Display.Resize(new Vector2Int(1024, 768)); return "resized"; });
            // Toggles relative to the current Screen.fullScreen state.
            Job("Display.FullScreen", display, () => { Display.FullScreen(!Screen.fullScreen); return "full screen " + Screen.fullScreen; });

            // JLog
            Job("JLog", canvas, () => Logged(() => JLog.Debug(canvas, false, "hello ", null, "library")).TrimEnd());

            // AlphaAnimation, ColorAnimation, ButtonEffect, DropdownItem
            GameObject fade = Scene.Object("Fade", canvas, typeof(CanvasGroup));
            AlphaAnimation alpha = fade.AddComponent<AlphaAnimation>();
            // Alternates targets: anything below 1 fades toward 1, and a full 1 fades toward 0.2,
            // e.g. 1 gives "to 0.2" and the next click gives "to 1".
            Job("Fade.Play", fade, () => { alpha.Play(alpha.currentAlpha < 1 ? 1 : 0.2f, 0.2f); return "to " + alpha.targetAlpha; });
            Scene.Object("Swatch", canvas, typeof(Image)).AddComponent<ColorAnimation>().Set("_eventInfos", new[]
                { Info(EventTriggerType.PointerEnter, UIDefine.COLOR_WARNING), Info(EventTriggerType.PointerExit, UIDefine.COLOR_GRAY_200) });
            Scene.Button("Effect", canvas, "Effect").gameObject.AddComponent<ButtonEffect>();
            DropdownItem item = Scene.Add<Image>("Item", canvas).gameObject.AddComponent<DropdownItem>();
            item.Set("_colorAnimation", item.gameObject.AddComponent<ColorAnimation>()).Set("_enterColor", UIDefine.COLOR_INFO).Set("_exitColor", Color.white);
            TMP_Text itemResult = Scene.Text("Item.Result", canvas);
            item.onClick.AddListener(clicked => itemResult.text = "clicked " + clicked.name);

            // SlideToggle, RoundImage
            Scene.Slide("Slide", canvas);
            RoundImage round = Scene.Add<RoundImage>("Round", canvas).Set("_outlineEnable", true).Set("_outlineThickness", 2f);
            round.rectTransform.sizeDelta = new Vector2(200, 100);
            // Flips shadowEnable and shows the new value, which is the result of the assignment
            // expression.
            Job("Round.Shadow", canvas, () => "shadow " + (round.shadowEnable = !round.shadowEnable));

            // SetMatchParent
            GameObject frame = Scene.Object("Frame", canvas);
            ((RectTransform)frame.transform).sizeDelta = new Vector2(300, 200);
            RectTransform fill = (RectTransform)Scene.Object("Frame.Fill", frame).transform;
            // The offset here and the half scale on the next line are set in advance, so the
            // Frame.Match result shows what SetMatchParent changes.
            fill.anchoredPosition = new Vector2(10, 5);
            fill.localScale = Vector3.one * 0.5f;
            Job("Frame.Match", frame, () => { fill.SetMatchParent(); return $"fill {fill.rect.size} at {fill.anchoredPosition} scale {fill.localScale}"; });

            // Simple Scroll-Snap examples
            GameObject slots = Scene.Object("Slots", canvas);
            SimpleScrollSnap[] snaps = { Scene.Add<SimpleScrollSnap>("Slot1", slots), Scene.Add<SimpleScrollSnap>("Slot2", slots) };
            SlotMachine machine = slots.AddComponent<SlotMachine>().Set("slots", snaps);
            // Reports each slot's Velocity read right after Spin, separated by spaces.
            Job("Slots.Spin", slots, () => { machine.Spin(); return string.Join(" ", snaps.Select(s => s.Velocity)); });
            ExpandInformation info = Scene.Object("Info", canvas, typeof(Animator)).AddComponent<ExpandInformation>();
            Job("Info.Expand", canvas, () => { info.Expand(); return "expanded"; });
            GameObject file = Scene.Object("File", canvas);
            Toggle check = Scene.Object("File.Check", file, typeof(Image)).AddComponent<Toggle>();
            // The four labels are made in index order, and the fields wired below take them as
            // name, date, size and kind.
            Text[] labels = "report.txt|2024-01-02|4 KB|Text".Split('|')
                .Select((label, i) => Scene.Add<Text>("File." + i, file).Set("m_Text", label).Set("m_Color", UIDefine.COLOR_GRAY_150)).ToArray();
            file.AddComponent<FileUI>().Set("toggle", check)
                .Set("nameText", labels[0]).Set("dateModifiedText", labels[1]).Set("sizeText", labels[2]).Set("kindText", labels[3]);
            Scene.Add<Rotator>("Rotator", canvas).Set("rotationSpeed", 90f);

            // Built under the same canvas, so it is activated together with the rest.
            BluetoothPanel.Build(canvas);
            canvas.SetActive(true);
            return canvas;
        }

        /// <summary>A button running the job and a text NAME.Result showing what it returns (null: unchanged).</summary>
        private static TMP_Text Job(string name, GameObject parent, Func<string> run)
        {
            // The button label is the part after the first dot, e.g. Usb.Scan gives Scan; with no
            // dot IndexOf returns -1, so JLog keeps its whole name.
            Button button = Scene.Button(name, parent, name.Substring(name.IndexOf('.') + 1));
            TMP_Text result = Scene.Text(name + ".Result", parent);
            // run is called again on every click.
            button.onClick.AddListener(() => result.text = run() ?? result.text);
            return result;
        }

        private static void Progress(TMP_Text text, string kind, float progress)
        {
            // A new sequence starts with kind when the text is empty or the previous sequence
            // ended at " 1"; otherwise values are appended, e.g. 0.5 then 1 gives "load: 0.5 1",
            // and a later 0.25 restarts as "load: 0.25".
            string shown = text.text.Length > 0 && !text.text.EndsWith(" 1") ? text.text : kind;
            // Invariant formatting keeps a dot as the decimal separator, and 0.## drops extra
            // digits, e.g. 0.333 shows as 0.33.
            text.text = shown + FormattableString.Invariant($" {progress:0.##}");
        }

        /// <summary>
        /// The Show button is placed on the canvas and Dismiss inside the box, which starts hidden,
        /// so only Show can be clicked at first.
        /// </summary>
        private static void Dialog<T>(GameObject canvas, string name, string show, string dismiss, string dialog) where T : MonoBehaviour
        {
            GameObject box = Scene.Object(name, canvas);
            Scene.Text(name + ".Text", box, name + " is shown");
            Scene.Add<T>(name + "Demo", canvas).Set(show, Scene.Button(name + ".Show", canvas, "Show"))
                .Set(dismiss, Scene.Button(name + ".Dismiss", box, "Dismiss")).Set(dialog, box.AddComponent<DialogBase>());
            box.SetActive(false);
        }

        /// <summary>A PrefabLoader with the essential paths and one group.</summary>
        public static PrefabLoader Loader(GameObject parent, string key, string[] group, params string[] essential)
        {
            // PrefabPathBundle is a nonpublic nested type, so its List<> is built with
            // MakeGenericType and filled through the nongeneric IList.
            Type type = typeof(PrefabLoader).GetNestedType("PrefabPathBundle", BindingFlags.NonPublic);
            IList groups = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            // Passing true to CreateInstance allows a nonpublic parameterless constructor.
            groups.Add(Activator.CreateInstance(type, true).Set("_paths", group.ToList()).Set("_key", key));
            return Scene.Add<PrefabLoader>("PrefabLoader", parent)
                .Set("_essentialPaths", Activator.CreateInstance(type, true).Set("_paths", essential.ToList())).Set("_groupPaths", groups);
        }

        private static Array Guides(params (RuntimePlatform, int, int, bool)[] guides)
        {
            Type type = typeof(Display).GetNestedType("Guide", BindingFlags.NonPublic);
            // Array.CreateInstance gives an array whose element type is Guide, so it can be
            // assigned to the m_Guide field.
            Array array = Array.CreateInstance(type, guides.Length);
            for (int i = 0; i < guides.Length; i++)
                array.SetValue(Activator.CreateInstance(type, true).Set("m_Platform", guides[i].Item1)
                    .Set("m_Size", new Vector2Int(guides[i].Item2, guides[i].Item3)).Set("m_IsFull", guides[i].Item4), i);
            return array;
        }

        public static ColorAnimation.EventInfo Info(EventTriggerType id, Color color)
        {
            return (ColorAnimation.EventInfo)((object)new ColorAnimation.EventInfo()).Set("_eventID", id).Set("_color", color);
        }

        /// <summary>What the action logs.</summary>
        public static string Logged(Action action)
        {
            // Captures whatever is written to Console.Error while the action runs, then puts the
            // previous writer back.
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            action();
            Console.SetError(error);
            return log.ToString();
        }
    }
}
