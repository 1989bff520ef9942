// Stand-in for TextMeshPro's uGUI controls (TMPro): text, input field and dropdown with TextMeshPro's value,
// notify, selection and list rules; the open list is what StandIn.Player's Choose picks from.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left = 513,
        Center = 514
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; SetVerticesDirty(); }
        }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;
    }

    public class TMP_InputField : Selectable
    {
        public class SelectionEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        private bool _editing;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public void SetTextWithoutNotify(string input)
        {
            m_Text = input ?? "";
        }

        public override void OnSelect(BaseEventData eventData)
        {
            _editing = true;
            onSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (_editing)
            {
                _editing = false;
                onEndEdit.Invoke(m_Text);
            }
            onDeselect.Invoke(m_Text);
        }

        /// <summary>The typed text, then Enter: the edit ends while the field stays selected.</summary>
        internal void Submit(string typed)
        {
            text = typed;
            _editing = false;
            onEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        private GameObject _list;
        internal List<string> shownItems = new List<string>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0)
                return;
            m_Value = System.Math.Clamp(input, m_Placeholder ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
                onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            bool shown = m_Value >= 0 && m_Value < options.Count;
            if (m_CaptionText)
                m_CaptionText.text = shown ? options[m_Value].text : "";
            if (m_Placeholder)
                m_Placeholder.gameObject.SetActive(!shown);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || _list != null)
                return;
            // The list is an empty GameObject made from no template, with no items and no blocker;
            // TMP_Dropdown builds its list, items and a blocker from its template.
            _list = CreateDropdownList(null);
            shownItems = options.Select(o => o.text).ToList();
            Player.openDropdown = this;
        }

        public void Hide()
        {
            if (_list == null)
                return;
            if (Player.openDropdown == this)
                Player.openDropdown = null;
            GameObject list = _list;
            _list = null;
            // The list is destroyed at once here, while TMP_Dropdown fades it out and destroys it
            // after a short delay.
            DestroyDropdownList(list);
        }

        internal void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            GameObject list = template ? Instantiate(template, transform, false) : new GameObject("Dropdown List");
            list.transform.SetParent(transform, false);
            return list;
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }
    }
}
