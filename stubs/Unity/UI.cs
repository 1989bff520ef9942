// Stand-in for Unity's uGUI (UnityEngine.UI): graphics that rebuild their material and mesh on the frame after
// they are marked dirty, and the controls' value, notify and interactable rules. Nothing is drawn.
using System.Collections.Generic;
using StandIn;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public sealed class CanvasRenderer : Component
    {
        private Material _material;

        /// <summary>The stand-in's view of the mesh last built.</summary>
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public int[] triangles { get; private set; } = new int[0];

        public void SetMaterial(Material material, int index)
        {
            // The index is ignored and only one material is kept, while Unity's CanvasRenderer
            // holds one material per index.
            _material = material;
        }

        public Material GetMaterial()
        {
            return _material;
        }

        internal void SetMesh(VertexHelper vh)
        {
            vertices = vh.positions.ToArray();
            triangles = vh.indices.ToArray();
        }
    }

    public class VertexHelper
    {
        internal readonly List<Vector3> positions = new List<Vector3>();
        internal readonly List<int> indices = new List<int>();

        public int currentVertCount
        {
            get { return positions.Count; }
        }

        public void Clear()
        {
            positions.Clear();
            indices.Clear();
        }

        /// <summary>Only the position is kept: nothing is drawn.</summary>
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            positions.Add(position);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        private bool _materialDirty = true, _verticesDirty = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; SetVerticesDirty(); }
        }

        public virtual Material material
        {
            get { return m_Material ?? (_defaultMaterial ?? (_defaultMaterial = new Material(new Shader("UI/Default")))); }
            set { m_Material = value; SetMaterialDirty(); }
        }

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        public virtual void SetMaterialDirty()
        {
            _materialDirty = true;
        }

        public virtual void SetVerticesDirty()
        {
            _verticesDirty = true;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.x, r.y), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.x, r.y + r.height), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.x + r.width, r.y), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>The canvas update: the mesh and the material for rendering, where marked dirty.</summary>
        internal void Rebuild()
        {
            CanvasRenderer renderer = canvasRenderer;
            if (renderer == null)
                return;
            if (_verticesDirty)
            {
                _verticesDirty = false;
                VertexHelper vh = new VertexHelper();
                OnPopulateMesh(vh);
                renderer.SetMesh(vh);
            }
            if (_materialDirty)
            {
                _materialDirty = false;
                Material m = material;
                if (this is MaskableGraphic maskable)
                    m = maskable.GetModifiedMaterial(m);
                renderer.SetMaterial(m, 0);
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        /// <summary>No mask in the stand-in: the material is used as it is.</summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            return baseMaterial;
        }
    }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Setting a sprite marks nothing dirty here, while uGUI's Image rebuilds when its sprite
        /// changes.
        /// </summary>
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            // Null is stored as null here and the vertices are dirtied even for unchanged text;
            // uGUI's Text stores null as an empty string and dirties only on a change.
            set { m_Text = value; SetVerticesDirty(); }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            // Only the flag counts here, while uGUI's Selectable also needs every parent
            // CanvasGroup to allow interaction.
            return m_Interactable;
        }

        public virtual void Select()
        {
            if (IsActive())
                Player.Select(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable())
                Player.Select(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button clicks here, while uGUI's Button answers only the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>
        /// Any pointer button flips the toggle here, while uGUI's Toggle answers only the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        internal void Submit(string typed)
        {
            text = typed;
            onEndEdit.Invoke(m_Text);
        }
    }
}
