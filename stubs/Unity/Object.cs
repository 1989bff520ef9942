// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, MonoBehaviour,
// Transform, RectTransform): only the members the project calls. The frame loop that drives it is StandIn.Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
                return !a && !b;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Equals here is plain reference equality, so a destroyed object never equals null through
        /// it, while Unity's Equals follows == and treats a destroyed object as equal to null.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal Object CloneShallow()
        {
            // MemberwiseClone copies every field by reference, serialized or not, so a List or
            // other non-Object reference is shared by original and clone, whereas Unity's
            // Instantiate copies serialized data into the clone.
            Object clone = (Object)MemberwiseClone();
            clone.destroyed = false;
            return clone;
        }

        /// <summary>
        /// Destruction takes effect at once, not at the end of the frame as in Unity, so the object
        /// tests false right after this call.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
                return;
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null && go.RootAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (obj is GameObject g)
                g.DestroyTree();
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here, where Unity logs an error.
                if (!(c is Transform))
                    c.gameObject.RemoveComponent(c);
            }
            else
                obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // One scene only: nothing is ever unloaded.
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = source.CloneTree(map);
            clone.name = source.name + "(Clone)";
            foreach (Object o in map.Values.ToList())
                Player.RemapFields(o, map);
            clone.transform.SetParent(parent, worldPositionStays);
            Player.Activate(clone);
            return (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;
        internal bool isAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            // A new GameObject always gets a RectTransform here, where Unity gives it a plain
            // Transform.
            Attach(new RectTransform());
            Player.roots.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return !destroyed && _activeSelf && (parent == null ? !isAsset : parent.gameObject.activeInHierarchy);
            }
        }

        internal bool RootAsset
        {
            get { return isAsset || (transform.parent != null && transform.parent.gameObject.RootAsset); }
        }

        /// <summary>
        /// Only Awake is ever sent on activation; Unity also sends OnEnable and OnDisable when
        /// SetActive changes the state.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            if (activeInHierarchy)
                Player.Activate(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t)
                    return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;
            T found = GetComponent<T>();
            if (found != null)
                return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
                if (!components.Any(c => require.m_Type0.IsInstanceOfType(c)))
                    AddComponent(require.m_Type0);
            Component component = Attach((Component)Activator.CreateInstance(type));
            if (activeInHierarchy)
                Player.Activate(this);
            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void RemoveComponent(Component component)
        {
            if (component is MonoBehaviour mb)
                Player.Destroyed(mb);
            component.destroyed = true;
            components.Remove(component);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToList())
                child.gameObject.DestroyTree();
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb)
                    Player.Destroyed(mb);
            foreach (Component c in components)
                c.destroyed = true;
            destroyed = true;
            transform.SetParent(null);
            Player.roots.Remove(this);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(name) { _activeSelf = _activeSelf };
            map[this] = clone;
            clone.components.Clear();
            foreach (Component c in components)
            {
                Component copy = (Component)c.CloneShallow();
                if (copy is MonoBehaviour mb)
                    mb.awakened = mb.started = false;
                if (copy is Transform t)
                    t.ResetLinks();
                map[c] = clone.Attach(copy);
            }
            foreach (Transform child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParent(clone.transform, false);
            return clone;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in Player.roots.ToList())
            {
                GameObject found = Player.FindActive(root, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A message that no method receives is silently dropped, while Unity's default
        /// RequireReceiver option logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb)
                    Player.Call(mb, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    /// <summary>
    /// Derives straight from Component with no enabled flag, so unlike Unity's MonoBehaviour it
    /// can't be switched off apart from its GameObject.
    /// </summary>
    public class MonoBehaviour : Component
    {
        internal bool awakened, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Player.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Player.StopCoroutine(routine);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localEulerAngles;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get { return _localEulerAngles; }
            set { _localEulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored and local values are kept, while Unity, when the flag is
        /// true, recomputes them to keep the world pose.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (_parent != null)
                _parent.children.Remove(this);
            else
                Player.roots.Remove(gameObject);
            _parent = parent;
            if (parent != null)
                parent.children.Add(this);
            else if (!gameObject.destroyed)
                Player.roots.Add(gameObject);
        }

        /// <summary>
        /// Adding axis times angle to the Euler angles matches Unity only for a turn about one
        /// coordinate axis, since Unity composes rotations as quaternions.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localEulerAngles += axis * angle;
        }

        internal void ResetLinks()
        {
            children = new List<Transform>();
            _parent = null;
        }

        private static float Wrap(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { _anchorMin = value; Player.DimensionsChanged(gameObject); }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { _anchorMax = value; Player.DimensionsChanged(gameObject); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; Player.DimensionsChanged(gameObject); }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
                Vector2 size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;

        public SpaceAttribute(float height = 8)
        {
            this.height = height;
        }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
