/*
 * Gives a UI element hover and press color feedback through its ColorAnimation. Pressed and focus
 * flags record pointer state, so leaving while held keeps the press color, and releasing returns
 * to the hover or default color.
 */
using DormeTix.CSharp.System;
using DormeTix.Unity.Engine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galbetro.Tool.UI
{
    [RequireComponent(typeof(ColorAnimation))]
    public class ButtonEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private ColorAnimation _colorAnimation;

        [SerializeField] private Color _defaultColor = new Color(0.267f, 0.267f, 0.267f, 1f);
        public Color defaultColor
        {
            get => _defaultColor;
            set
            {
                // The new default is applied at once, stopping any running animation, only when
                // Compare.SetStruct reports a change and the element is neither hovered nor
                // pressed. Otherwise the color shows on the next return to default.
                if (Compare.SetStruct(ref _defaultColor, value) && _isFocus == false && _isPressed == false)
                {
                    if (_colorAnimation.isPlaying)
                    {
                        _colorAnimation.Stop();
                    }
                    _colorAnimation.SetColor(_defaultColor);
                }
            }
        }
        [SerializeField] private Color _downColor = new Color(0.2f, 0.2f, 0.2f, 1f);
        [SerializeField] private Color _enterColor = new Color(0.333f, 0.333f, 0.333f, 1f);

        private bool _isPressed;
        private bool _isFocus;

        private void Start()
        {
            // Falls back to the component that RequireComponent guarantees when none is assigned
            // in the inspector.
            if (!_colorAnimation)
            {
                _colorAnimation = GetComponent<ColorAnimation>();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _isPressed = true;

            _colorAnimation.Play(_downColor);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _isPressed = false;

            // Releasing over the element returns to the hover color; elsewhere it returns to
            // default.
            _colorAnimation.Play(_isFocus ? _enterColor : _defaultColor);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isFocus = true;

            _colorAnimation.Play(_enterColor);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isFocus = false;

            if (!_isPressed)
            {
                _colorAnimation.Play(_defaultColor);
            }
        }

        /// <summary>
        /// Clears both pointer flags and sets the default color directly, without animating.
        /// </summary>
        public void Default()
        {
            _isPressed = false;
            _isFocus = false;

            _colorAnimation.SetColor(_defaultColor);
        }
    }
}
