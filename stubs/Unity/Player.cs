// Stand-in for the Unity player itself: the frame loop (posted work, Start, Update, coroutines, UI rebuild), its
// SynchronizationContext, the EventSystem's pointer input and a text dump of the UI in place of the renderer.
// A host (the example, the tests) builds a scene in code and drives it through this class.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Player
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static LoopContext context = new LoopContext();
        private static GameObject hovered, selected;
        internal static TMP_Dropdown openDropdown;

        public static int frameCount { get; private set; }

        /// <summary>Extra dump text for components the stand-in doesn't know (null: nothing).</summary>
        public static Func<Component, string> describe;

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            frameCount++;

            while (context.queue.TryDequeue(out (SendOrPostCallback callback, object state) work))
                Guard(() => work.callback(work.state));
            foreach (AsyncOperation op in operations.ToList())
                op.Step();

            List<MonoBehaviour> behaviours = Behaviours(roots.ToList());
            foreach (MonoBehaviour mb in behaviours)
                if (mb && mb.awakened && !mb.started && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            // Only Start and Update are sent in the frame loop; Unity also sends LateUpdate,
            // FixedUpdate and other per-frame messages.
            foreach (MonoBehaviour mb in behaviours)
                if (mb && mb.started && mb.gameObject.activeInHierarchy)
                    Call(mb, "Update");

            foreach (Coroutine c in routines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                    routines.Remove(c);
                else if (!c.done && c.frame < frameCount && c.Ready())
                    Step(c);
            }

            foreach (MonoBehaviour mb in Behaviours(roots.ToList()))
                if (mb is Graphic g && mb.gameObject.activeInHierarchy)
                    g.Rebuild();
        }

        /// <summary>Runs frames for the given seconds of real time.</summary>
        public static void Run(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>Runs frames until done() holds or the timeout (real seconds) passes.</summary>
        public static bool RunUntil(Func<bool> done, float timeout = 60)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > timeout)
                    return false;
                Frame();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>Runs frames for at least minSeconds and until no posted work nor async void handler is pending.</summary>
        public static bool Settle(float minSeconds = 0.3f, float timeout = 120)
        {
            Run(minSeconds);
            return RunUntil(() => context.queue.IsEmpty && context.pending == 0, timeout);
        }

        /// <summary>Destroys the whole scene and forgets every pending frame job and resource.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToList())
                Object.Destroy(root);
            roots.Clear();
            routines.Clear();
            operations.Clear();
            Resources.assets.Clear();
            context = new LoopContext();
            hovered = selected = null;
            openDropdown = null;
        }

        /// <summary>Registers an asset that Resources loads by path; a GameObject asset stays out of the scene.</summary>
        public static void AddResource(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                go.isAsset = true;
                roots.Remove(go);
            }
            Resources.assets[path] = asset;
        }

        internal static void Post(Action action)
        {
            context.Post(_ => action(), null);
        }

        // --- Input, as the EventSystem delivers it ---

        public static bool Click(GameObject target)
        {
            if (openDropdown != null)
            {
                // The open list's blocker takes the click and closes the list.
                openDropdown.Hide();
                return false;
            }
            if (!target || !target.activeInHierarchy)
                return false;

            PointerEventData data = new PointerEventData();
            if (hovered != target)
            {
                if (hovered)
                    Execute<IPointerExitHandler>(hovered, h => h.OnPointerExit(data));
                hovered = target;
                Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            }
            if (Handler<ISelectHandler>(target) != selected)
                Select(null);
            Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return true;
        }

        /// <summary>Types text into an input field and ends the edit as Enter would.</summary>
        public static bool Type(GameObject target, string text)
        {
            Selectable field = target ? (Selectable)target.GetComponent<TMP_InputField>() ?? target.GetComponent<InputField>() : null;
            if (field == null || !field.IsActive() || !field.IsInteractable())
                return false;
            if (selected != target)
                Select(target);
            if (field is TMP_InputField tmp)
                tmp.Submit(text);
            else
                ((InputField)field).Submit(text);
            return true;
        }

        /// <summary>Chooses an item of the open list of the dropdown.</summary>
        public static bool Choose(GameObject target, int index)
        {
            TMP_Dropdown dropdown = target ? target.GetComponent<TMP_Dropdown>() : null;
            if (dropdown == null || dropdown != openDropdown || index < 0 || index >= dropdown.shownItems.Count)
                return false;
            dropdown.OnSelectItem(index);
            return true;
        }

        internal static void Select(GameObject target)
        {
            if (selected == target)
                return;
            GameObject old = selected;
            selected = target;
            BaseEventData data = new BaseEventData();
            if (old)
                foreach (IDeselectHandler h in old.components.OfType<IDeselectHandler>().ToList())
                    Guard(() => h.OnDeselect(data));
            if (target)
                foreach (ISelectHandler h in target.components.OfType<ISelectHandler>().ToList())
                    Guard(() => h.OnSelect(data));
        }

        private static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.gameObject.components.OfType<T>().Any())
                    return t.gameObject;
            return null;
        }

        private static void Execute<T>(GameObject go, Action<T> action)
        {
            GameObject handler = Handler<T>(go);
            if (handler != null)
                foreach (T h in handler.components.OfType<T>().ToList())
                    Guard(() => action(h));
        }

        // --- The renderer's stand-in: a text dump ---

        public static string Dump()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in roots.ToList())
                Dump(root, 0, sb);
            return sb.ToString();
        }

        private static void Dump(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy)
                return;
            string indent = new string(' ', depth * 2);
            foreach (Component c in go.components.ToList())
            {
                string line = Describe(c) ?? describe?.Invoke(c);
                if (line != null)
                    sb.Append(indent).Append(go.name).Append(": ").AppendLine(line.Replace("\r\n", "\n").Replace("\n", "\n" + indent + "    "));
            }
            foreach (Transform child in go.transform.children.ToList())
                Dump(child.gameObject, depth + 1, sb);
        }

        private static string Describe(Component c)
        {
            string state = c is Selectable s && !s.interactable ? " (disabled)" : "";
            switch (c)
            {
                case TMP_Dropdown d:
                    string list = d == openDropdown ? string.Concat(d.shownItems.Select((item, i) => $"\n  {i}: {item}")) : "";
                    return $"<{d.captionText?.text}>{state}{list}";
                case TMP_InputField f:
                    return $"[{f.text}]{state}";
                case InputField f:
                    return $"[{f.text}]{state}";
                case Toggle t:
                    return (t.isOn ? "(on)" : "(off)") + state;
                case Button _:
                    return "(button)" + state;
                case TMP_Text t:
                    TMP_Dropdown owner = c.transform.parent?.gameObject.GetComponent<TMP_Dropdown>();
                    return owner != null && owner.captionText == t ? null : $"\"{t.text}\"";
                case Text t:
                    return $"\"{t.text}\"";
            }
            return null;
        }

        // --- Lifecycle ---

        private static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> gameObjects)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in gameObjects)
                if (go.activeInHierarchy)
                {
                    list.AddRange(go.components.OfType<MonoBehaviour>());
                    list.AddRange(Behaviours(go.transform.children.Select(t => t.gameObject).ToList()));
                }
            return list;
        }

        /// <summary>Awakes what became active in this object's hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.awakened && mb && go.activeInHierarchy)
                {
                    mb.awakened = true;
                    Call(mb, "Awake");
                }
            foreach (Transform child in go.transform.children.ToList())
                Activate(child.gameObject);
        }

        /// <summary>
        /// Only OnDestroy is sent, while Unity first sends OnDisable to an enabled behaviour on an
        /// active object.
        /// </summary>
        internal static void Destroyed(MonoBehaviour mb)
        {
            routines.RemoveAll(c => c.owner == mb);
            if (mb.awakened)
                Call(mb, "OnDestroy");
        }

        internal static void DimensionsChanged(GameObject go)
        {
            if (go != null && go.activeInHierarchy)
                foreach (MonoBehaviour mb in Behaviours(new[] { go }))
                    if (mb is UIBehaviour && mb.awakened)
                        Call(mb, "OnRectTransformDimensionsChange");
        }

        internal static GameObject FindActive(GameObject go, string name)
        {
            if (!go.activeInHierarchy)
                return null;
            if (go.name == name)
                return go;
            foreach (Transform child in go.transform.children.ToList())
            {
                GameObject found = FindActive(child.gameObject, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Calls a method by name (no argument or one) as Unity's messages do; exceptions are logged.</summary>
        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo method;
            Type type = mb.GetType();
            lock (methods)
                if (!methods.TryGetValue((type, name), out method))
                {
                    for (Type t = type; method == null && t != null; t = t.BaseType)
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                    methods[(type, name)] = method;
                }
            if (method != null)
                Guard(() => method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { arg }));
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException t ? t.InnerException : e);
            }
        }

        /// <summary>Points references into an instantiated hierarchy at the clones, as Instantiate does.</summary>
        internal static void RemapFields(Object o, Dictionary<Object, Object> map)
        {
            if (!(o is Component))
                return;
            for (Type t = o.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(o);
                    if (value is Object u && map.TryGetValue(u, out Object clone))
                        f.SetValue(o, clone);
                    else if (value is UnityEventBase)
                        f.SetValue(o, Activator.CreateInstance(value.GetType()));
                    else if (value is Object[] array)
                    {
                        Object[] copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] is object && map.TryGetValue(copy[i], out Object mapped))
                                copy[i] = mapped;
                        f.SetValue(o, copy);
                    }
                }
        }

        // --- Coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in routines.Where(c => c.routine == routine).ToList())
            {
                c.done = true;
                routines.Remove(c);
            }
        }

        private static void Step(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more || c.done)
            {
                c.done = true;
                routines.Remove(c);
                return;
            }
            object wait = c.routine.Current;
            if (wait is IEnumerator nested)
                wait = StartCoroutine(c.owner, nested);
            c.wait = wait;
            c.until = wait is WaitForSeconds w ? Time.time + w.seconds : 0;
            c.frame = frameCount;
        }

        private sealed class LoopContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            internal int pending;

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pending);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
