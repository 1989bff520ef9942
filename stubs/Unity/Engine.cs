// Stand-in for the Unity engine's services (Time, Debug, Application, Screen, coroutine yields, Resources,
// JsonUtility, Animator, CanvasGroup, Sprite, Shader, Material, Random, AndroidJavaObject): only what the project
// calls, working in this process instead of a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            // This is always LinuxPlayer, whatever system the process runs on, while Unity reports
            // the platform the player actually runs on.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
    }

    public static class Screen
    {
        /// <summary>
        /// The size starts at a fixed 1920×1080 instead of the real display or window size that
        /// Unity reports.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows at once here, while Unity applies a resolution change only when
            // the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive >= maxExclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;

        internal bool Ready()
        {
            switch (wait)
            {
                case WaitForSeconds _:
                    return Time.time >= until;
                case Coroutine nested:
                    return nested == null || nested.done;
                case AsyncOperation op:
                    return op.isDone;
            }
            return true;
        }
    }

    /// <summary>Finishes over a few frames, its progress rising each frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// The operation finishes after exactly three calls to Step, however much work there is:
        /// progress reads 0, then 1/3 and 2/3, then 1. Unity's progress follows the real loading.
        /// </summary>
        private const int FRAMES = 3;
        private int _frames;

        public float progress
        {
            get { return Math.Min(1f, _frames / (float)FRAMES); }
        }

        public bool isDone
        {
            get { return _frames >= FRAMES; }
        }

        internal AsyncOperation Begin(bool done = false)
        {
            _frames = done ? FRAMES : 0;
            if (!done)
                Player.operations.Add(this);
            return this;
        }

        internal void Step()
        {
            if (++_frames >= FRAMES)
                Player.operations.Remove(this);
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset
        {
            // This gives null until the operation is done. In Unity, reading asset early blocks
            // until the load finishes and then returns it.
            get { return isDone ? loaded : null; }
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return path != null && assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return (ResourceRequest)new ResourceRequest { loaded = Load<T>(path) }.Begin();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Unlike Unity, nothing is unloaded here: any other asset is left as it is, and only
            // the GameObject or Component misuse is reported.
            if (assetToUnload is GameObject || assetToUnload is Component)
                Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components / AssetBundles or GameManagers");
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Assets live as long as the host's registry: nothing else holds memory to free.
            return new AsyncOperation().Begin(true);
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return default;
            using (JsonDocument doc = JsonDocument.Parse(json))
                return (T)Read(doc.RootElement, typeof(T));
        }

        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                    Write(writer, obj);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            // Every public or [SerializeField] instance field counts, including readonly and
            // [NonSerialized] ones, which Unity's serializer skips.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
            return fields;
        }

        private static object Read(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null)
                return null;
            if (type == typeof(string))
                return e.GetString();
            if (type == typeof(bool))
                return e.GetBoolean();
            if (type.IsEnum)
                return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive)
                return Convert.ChangeType(e.GetDouble(), type);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                object[] items = e.EnumerateArray().Select(x => Read(x, item)).ToArray();
                Array array = Array.CreateInstance(item, items.Length);
                Array.Copy(items, array, items.Length);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            object obj = RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo f in Fields(type))
                if (e.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(obj, Read(value, f.FieldType));
            return obj;
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null:
                    w.WriteNullValue();
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                case Enum en:
                    w.WriteNumberValue(Convert.ToInt64(en));
                    break;
                case IConvertible n when value.GetType().IsPrimitive:
                    w.WriteNumberValue(n.ToDouble(null));
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list)
                        Write(w, item);
                    w.WriteEndArray();
                    break;
                default:
                    w.WriteStartObject();
                    foreach (FieldInfo f in Fields(value.GetType()))
                    {
                        w.WritePropertyName(f.Name);
                        Write(w, f.GetValue(value));
                    }
                    w.WriteEndObject();
                    break;
            }
        }
    }

    public sealed class Animator : Component
    {
        /// <summary>
        /// Any parameter name is stored and read back, with no controller behind it, and an unknown
        /// name gives false silently. Unity's Animator only knows the parameters its controller
        /// defines and warns about others.
        /// </summary>
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return _bools.TryGetValue(name, out bool value) && value;
        }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Shader : Object
    {
        private static string[] _declared;

        internal Shader(string name)
        {
            this.name = name;
        }

        /// <summary>Finds a shader by the name a .shader file of the build output declares.</summary>
        public static Shader Find(string name)
        {
            if (_declared == null)
                _declared = Directory.GetFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories)
                    .Select(file => Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\""))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
            // The declared names are read once per process, so .shader files added later are never
            // found. Each successful call makes a new Shader object, where Unity returns the same
            // one.
            return _declared.Contains(name) ? new Shader(name) : null;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
            name = shader.name;
        }

        public Shader shader { get; }

        public void SetFloat(string name, float value) { _values[name] = value; }
        /// <summary>
        /// A value never set reads as 0, the zero vector or transparent black, not the default the
        /// shader declares, as Unity would give.
        /// </summary>
        public float GetFloat(string name) { return _values.TryGetValue(name, out object v) ? (float)v : 0; }
        public void SetVector(string name, Vector4 value) { _values[name] = value; }
        public Vector4 GetVector(string name) { return _values.TryGetValue(name, out object v) ? (Vector4)v : Vector4.zero; }
        public void SetColor(string name, Color value) { _values[name] = value; }
        public Color GetColor(string name) { return _values.TryGetValue(name, out object v) ? (Color)v : new Color(0, 0, 0, 0); }
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    /// <summary>Creates the plug-in class of the same full name (a stand-in under stubs/) and calls it by name.</summary>
    public class AndroidJavaObject
    {
        private readonly object _instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            // A class found in neither the loaded assemblies nor the DLLs beside the program
            // raises a plain Exception, where Unity throws AndroidJavaException.
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
                ?? Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Select(TryLoad).Select(a => a?.GetType(className)).FirstOrDefault(t => t != null)
                ?? throw new Exception("java.lang.ClassNotFoundException: " + className);
            _instance = Activator.CreateInstance(type, args);
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        private object Invoke(string methodName, object[] args)
        {
            // This takes the first public method with that name and argument count, without
            // matching argument types. A missing method makes First throw
            // InvalidOperationException rather than Unity's AndroidJavaException.
            MethodInfo method = _instance.GetType().GetMethods().First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(_instance, args);
            }
            catch (TargetInvocationException e)
            {
                // The method's own exception is rethrown as it is, with its stack trace restarting
                // here, where Unity wraps Java exceptions in AndroidJavaException.
                throw e.InnerException;
            }
        }

        private static Assembly TryLoad(string file)
        {
            try
            {
                return Assembly.LoadFrom(file);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }
    }
}

namespace com.unity3d.player
{
    /// <summary>The Java side's way back into Unity: the message reaches the GameObject on the next frame.</summary>
    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            Player.Post(() => UnityEngine.GameObject.Find(gameObjectName)?.SendMessage(methodName, message));
        }
    }
}
