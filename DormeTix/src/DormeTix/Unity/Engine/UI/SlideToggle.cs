/*
 * A sliding on/off switch: a click on the background or the handle flips a pending value, and Play
 * animates the handle's x position, the background and handle colors and the symbol alphas toward
 * it. When the handle arrives, the coroutine commits the value through SetOnOffValue, which snaps
 * every part to its final state and raises onValueChanged. _isOn holds the committed value,
 * _targetValue the pending one, and player the running slide. Awake finds or adds the helper
 * components and computes the handle's two end positions, which Start and Play rely on.
 */
using DormeTix.CSharp.System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DormeTix.Unity.Engine.UI
{
    public class SlideToggle : UIBehaviour
    {
        [SerializeField, Header("슬라이드 토글 설정")]
        private GameObject _toggle;

        /// <summary>
        /// The committed state; during a slide it keeps the old value until AnimationPlayer
        /// finishes.
        /// </summary>
        [SerializeField] private bool _isOn;

        /// <summary>
        /// Swaps the on and off handle positions computed in UpdatePosition.
        /// </summary>
        [SerializeField] private bool _reverse;

        /// <summary>
        /// Seconds for a full slide from one end to the other; shorter moves get a proportional
        /// share in Play.
        /// </summary>
        [SerializeField, Range(0, 1)] private float _runtime = 0.15f;

        [SerializeField] private bool _useBackgroundColorAnimation = true;

        [SerializeField] private bool _useSymbolAlphaAnimation = true;

        [SerializeField] private bool _useHandleColorAnimation = true;

        [SerializeField, Header("슬라이드 바")] private GameObject _background;

        [SerializeField] private Color _onBackgroundColor;

        [SerializeField] private Color _offBackgroundColor;

        [SerializeField, Header("on/off 오브젝트")] private GameObject _onSymbol;

        [SerializeField] private GameObject _offSymbol;

        [SerializeField, Header("슬라이드 핸들")] private GameObject _handle;

        /// <summary>
        /// Inset of the handle from the toggle's edge at both ends.
        /// </summary>
        [SerializeField] private float _offset;

        [SerializeField, Space] private Color _onHandleColor;

        [SerializeField] private Color _offHandleColor;

        [SerializeField, Space] public UnityEvent<bool> _onValueChanged;

        private Graphic _backgroundGraphic;

        private Graphic _handleGraphic;

        private RectTransform _handleRectTransform;

        private CanvasGroup _onSymbolCanvasGroup;

        private CanvasGroup _offSymbolCanvasGroup;

        private ColorAnimation _backgroundColorAnimation;

        private ColorAnimation _handleColorAnimation;

        private AlphaAnimation _onSymbolAlphaAnimation;

        private AlphaAnimation _offSymbolAlphaAnimation;

        /// <summary>
        /// The pending value flipped by each click; it differs from _isOn only while a slide is
        /// under way.
        /// </summary>
        private bool _targetValue;

        private float _onPositionX;

        private float _offPositionX;

        /// <summary>
        /// The running AnimationPlayer; AnimationPlayer exits at once while this is null.
        /// </summary>
        private IEnumerator player { get; set; }

        public bool isOn
        {
            get => _isOn;
            set
            {
                // A click's slide still running is turned back, as a second click would.
                if (_targetValue != _isOn && value == _isOn)
                    OnClicked();
                // SetOnOffValue applies the value at once, without animation, and raises
                // onValueChanged only when SetStruct reports a change.
                SetOnOffValue(value);
            }
        }

        public GameObject handle => _handle;

        /// <summary>
        /// Creates the event on first access so callers can add listeners even when none was
        /// serialized.
        /// </summary>
        public UnityEvent<bool> onValueChanged
        {
            get
            {
                if (_onValueChanged == null)
                    _onValueChanged = new UnityEvent<bool>();

                return _onValueChanged;
            }
        }

        protected override void Awake()
        {
            // The toggle is always this object, whatever was serialized; UpdatePosition reads its
            // width.
            _toggle = gameObject;
            _targetValue = _isOn;

            if (_background)
            {
                _backgroundGraphic = _background.GetComponent<Graphic>();
                // The background and the handle both look up one PointerClick entry, so an entry
                // already set up on the object gets the extra listener instead of a duplicate
                // entry.
                EventTrigger.Entry onClick = GetPointerClickEntry(_background);
                onClick.callback.AddListener(eventData => { OnClicked(); });

                if (_useBackgroundColorAnimation)
                {
                    _backgroundColorAnimation = _background.GetComponent<ColorAnimation>();
                    if (!_backgroundColorAnimation)
                        _backgroundColorAnimation = _background.AddComponent<ColorAnimation>();
                    // The helper starts at the current state so the first animation begins from
                    // the right color.
                    _backgroundColorAnimation.SetColor(_isOn ? _onBackgroundColor : _offBackgroundColor);
                }
            }

            if (_onSymbol)
            {
                _onSymbolCanvasGroup = _onSymbol.GetComponent<CanvasGroup>();
                if (!_onSymbolCanvasGroup)
                    _onSymbolCanvasGroup = _onSymbol.AddComponent<CanvasGroup>();
                // Alpha is set directly as well as through the helper, because the helper exists
                // only while symbol animation is on.
                _onSymbolCanvasGroup.alpha = _isOn ? 1 : 0;

                if (_useSymbolAlphaAnimation)
                {
                    _onSymbolAlphaAnimation = _onSymbol.GetComponent<AlphaAnimation>();
                    if (!_onSymbolAlphaAnimation)
                        _onSymbolAlphaAnimation = _onSymbol.AddComponent<AlphaAnimation>();
                    _onSymbolAlphaAnimation.SetAlpha(_isOn ? 1 : 0);
                }
            }

            if (_offSymbol)
            {
                _offSymbolCanvasGroup = _offSymbol.GetComponent<CanvasGroup>();
                if (!_offSymbolCanvasGroup)
                    _offSymbolCanvasGroup = _offSymbol.AddComponent<CanvasGroup>();
                _offSymbolCanvasGroup.alpha = _isOn ? 0 : 1;

                if (_useSymbolAlphaAnimation)
                {
                    _offSymbolAlphaAnimation = _offSymbol.GetComponent<AlphaAnimation>();
                    if (!_offSymbolAlphaAnimation)
                        _offSymbolAlphaAnimation = _offSymbol.AddComponent<AlphaAnimation>();
                    _offSymbolAlphaAnimation.SetAlpha(_isOn ? 0 : 1);
                }
            }

            if (_handle)
            {
                _handleRectTransform = handle.transform as RectTransform;
                _handleGraphic = _handle.GetComponent<Graphic>();
                // The end positions must exist before Start calls UpdateComponent, which places
                // the handle at one of them.
                UpdatePosition();
                EventTrigger.Entry onClick = GetPointerClickEntry(_handle);
                onClick.callback.AddListener(eventData => { OnClicked(); });

                if (_useHandleColorAnimation)
                {
                    _handleColorAnimation = _handle.GetComponent<ColorAnimation>();
                    if (!_handleColorAnimation)
                        _handleColorAnimation = _handle.AddComponent<ColorAnimation>();
                    _handleColorAnimation.SetColor(_isOn ? _onHandleColor : _offHandleColor);
                }
            }
        }

        protected override void Start()
        {
            UpdateComponent(_isOn);
        }

        /// <summary>
        /// Reuses an existing PointerClick entry on the object's EventTrigger, adding the trigger
        /// or the entry only when missing.
        /// </summary>
        private EventTrigger.Entry GetPointerClickEntry(GameObject obj)
        {
            EventTrigger eventTrigger = obj.GetComponent<EventTrigger>();
            if (!eventTrigger)
                eventTrigger = obj.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = null;
            foreach (EventTrigger.Entry trigger in eventTrigger.triggers)
            {
                if (trigger.eventID == EventTriggerType.PointerClick)
                {
                    entry = trigger;
                    break;
                }
            }

            if (entry == null)
            {
                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerClick;
                eventTrigger.triggers.Add(entry);
            }

            return entry;
        }

        /// <summary>
        /// Positions are computed once, from sizeDelta, which equals the width only when the
        /// anchors coincide, so a later resize does not move the ends. Example: toggle width 100,
        /// handle 40, offset 5 and pivot 0.5 give on 25 and off -25; with pivot 0 both shift by -20
        /// to 5 and -45, because the handle's position then marks its left edge.
        /// </summary>
        private void UpdatePosition()
        {
            float toggleWidth = ((RectTransform)_toggle.transform).sizeDelta.x;
            float handleWidth = _handleRectTransform.sizeDelta.x;
            float positionX = toggleWidth * 0.5f - handleWidth * 0.5f - _offset;
            var reversePositionX = positionX * -1;
            positionX += handleWidth * (_handleRectTransform.pivot.x - 0.5f);
            reversePositionX += handleWidth * (_handleRectTransform.pivot.x - 0.5f);
            _onPositionX = _reverse ? reversePositionX : positionX;
            _offPositionX = _reverse ? positionX : reversePositionX;
        }

        /// <summary>
        /// Snaps every part to a state without animation and keeps the handle's y.
        /// </summary>
        private void UpdateComponent(bool isOn)
        {
            if (_backgroundGraphic)
                _backgroundGraphic.color = isOn ? _onBackgroundColor : _offBackgroundColor;
            if (_onSymbolCanvasGroup)
                _onSymbolCanvasGroup.alpha = _isOn ? 1 : 0;
            if (_offSymbolCanvasGroup)
                _offSymbolCanvasGroup.alpha = _isOn ? 0 : 1;
            if (_handleGraphic)
                _handleGraphic.color = isOn ? _onHandleColor : _offHandleColor;

            float xPos = isOn ? _onPositionX : _offPositionX;
            float yPos = _handleRectTransform.localPosition.y;
            SetHandlePosition(new Vector2(xPos, yPos));
        }

        private void OnClicked()
        {
            // Flipping the pending value rather than _isOn lets a second click during a slide send
            // the handle back.
            _targetValue = !_targetValue;
            Play(_targetValue);
        }

        public void Play(bool targetValue)
        {
            // A running slide is stopped first so two coroutines never move the handle at once.
            if (player != null)
            {
                StopCoroutine(player);
                player = null;
            }

            // The duration scales with the distance left. Example: ends at 25 and -25 with
            // _runtime 0.15 give 0.003 seconds per unit, so a handle at 0 heading to 25 takes
            // 0.075 seconds.
            float xPos = targetValue ? _onPositionX : _offPositionX;
            float width = System.Math.Abs(_offPositionX - _onPositionX);
            float widthRuntime = _runtime / width;
            float xPosCurrent = _handleRectTransform.localPosition.x;
            float xPosGap = System.Math.Abs(xPos - xPosCurrent);
            float runtime = xPosGap * widthRuntime;

            // player is assigned before StartCoroutine runs the first step, so the null check at
            // the start of AnimationPlayer passes.
            StartCoroutine(player = AnimationPlayer(targetValue, xPos, runtime));

            // Helpers exist only if their animation flag was on in Awake; if the flag was turned
            // off since, the color or alpha is set at once instead.
            if (_backgroundColorAnimation)
                if (_useBackgroundColorAnimation)
                    _backgroundColorAnimation.Play(targetValue ? _onBackgroundColor : _offBackgroundColor, runtime);
                else
                    _backgroundColorAnimation.SetColor(targetValue ? _onBackgroundColor : _offBackgroundColor);

            if (_onSymbolAlphaAnimation)
                if (_useSymbolAlphaAnimation)
                    _onSymbolAlphaAnimation.Play(targetValue ? 1 : 0, runtime);
                else
                    _onSymbolCanvasGroup.alpha = targetValue ? 1 : 0;

            if (_offSymbolAlphaAnimation)
                if (_useSymbolAlphaAnimation)
                    _offSymbolAlphaAnimation.Play(targetValue ? 0 : 1, runtime);
                else
                    _offSymbolCanvasGroup.alpha = targetValue ? 0 : 1;

            if (_handleColorAnimation)
                if (_useHandleColorAnimation)
                    _handleColorAnimation.Play(targetValue ? _onHandleColor : _offHandleColor, runtime);
                else
                    _handleColorAnimation.SetColor(targetValue ? _onHandleColor : _offHandleColor);
        }

        private void SetOnOffValue(bool isOn)
        {
            // Matching _targetValue to _isOn clears any pending click, so the isOn setter sees no
            // slide in progress.
            if (_isOn.SetStruct(isOn))
            {
                _targetValue = _isOn;
                UpdateComponent(_isOn);
                if (_onValueChanged != null)
                    _onValueChanged.Invoke(_isOn);
            }
        }

        /// <summary>
        /// A Vector2 argument converts with z 0, so the handle's z is reset on every move.
        /// </summary>
        private void SetHandlePosition(Vector3 position)
        {
            if (_handleRectTransform)
                _handleRectTransform.localPosition = position;
        }

        private void SetHandlePositionX(float x)
        {
            if (_handleRectTransform)
                SetHandlePosition(new Vector2(x, _handleRectTransform.localPosition.y));
        }

        /// <summary>
        /// The handle moves linearly from its start by gap times the normalized time; Lerp clamps
        /// at 1, so the last frame lands exactly on x and the loop ends. A runtime of 0 makes the
        /// step infinite and finishes on the first frame.
        /// </summary>
        protected virtual IEnumerator AnimationPlayer(bool value, float x, float runtime)
        {
            if (player == null || !_handleRectTransform)
                yield break;

            float time = 0;
            float current = _handleRectTransform.localPosition.x;
            float gap = x - current;

            // If the handle already sits at x, the loop is skipped and the value is committed at
            // once.
            while (player != null && current != x)
            {
                time += Time.deltaTime / runtime;
                float ratio = Mathf.Lerp(0, 1, time);
                SetHandlePositionX(current + gap * ratio);

                if (ratio == 1)
                    break;

                // One step per frame, paced by Time.deltaTime.
                yield return null;
            }

            // The value is committed only after the slide ends; a stopped coroutine never reaches
            // this point.
            SetOnOffValue(value);
        }
    }
}
