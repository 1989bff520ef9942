/*
 * One dropdown entry that tints itself on hover and raises clicks with the item itself as the
 * argument, so one listener can serve every entry.
 */
using DormeTix.Unity.Engine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galbetro.Tool.UI
{
    public class DropdownItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Created once per item and exposed without a setter, so listeners are added to it rather
        /// than the event being replaced.
        /// </summary>
        public UnityEvent<DropdownItem> onClick { get; } = new();

        [SerializeField, Header("Focus effect")]
        private ColorAnimation _colorAnimation;
        [SerializeField]
        private Color _enterColor;
        [SerializeField]
        private Color _exitColor;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The animation is optional; without one, the item only raises clicks.
            if (_colorAnimation)
            {
                _colorAnimation.Play(_enterColor, 0);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_colorAnimation)
            {
                _colorAnimation.Play(_exitColor, 0);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke(this);
        }
    }
}
