/*
 * Tweens a target Graphic's color toward a chosen color over runtime seconds, and can start these
 * tweens from EventTrigger events. Awake picks the object that receives events, Start caches the
 * Graphic and wires one listener per EventInfo that calls Play with that entry's color, and
 * AnimationPlayer steps the color each frame using component-wise Color arithmetic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DormeTix.CSharp.System;
using DormeTix.CSharp.System.Collections;

namespace DormeTix.Unity.Engine.UI
{
    public class ColorAnimation : UIAnimation
    {
        #region /* --- Editable --- */
        [Header("애니메이션의 목표값")]
        [SerializeField]
        private Color _targetColor = Color.white;

        /// <summary>
        /// Object whose EventTrigger starts the tweens; when left empty, Awake falls back to
        /// target.
        /// </summary>
        [Header("이벤트 별 애니메이션")]
        [SerializeField]
        private GameObject _eventTarget;

        [SerializeField]
        private EventInfo[] _eventInfos;
        #endregion

        #region /* --- Private --- */
        private Graphic _targetGraphic;

        /// <summary>
        /// Inspector pair of a trigger event type and the color to tween to when that event fires.
        /// </summary>
        [System.Serializable]
        public struct EventInfo
        {
            [SerializeField]
            private EventTriggerType _eventID;

            [SerializeField]
            private Color _color;

            public EventTriggerType eventID
            {
                get
                {
                    return _eventID;
                }
            }

            public Color color
            {
                get
                {
                    return _color;
                }
            }
        }
        #endregion

        #region /* --- Property --- */
        public Color targetColor
        {
            get
            {
                return _targetColor;
            }
        }
        #endregion

        #region /* --- Override --- */
        protected override void Awake()
        {
            base.Awake();

            if (!_eventTarget)
            {
                _eventTarget = target;
            }
        }

        protected override void Start()
        {
            // With no Graphic on target, _targetGraphic stays null, so SetColor does nothing and
            // AnimationPlayer exits at once.
            _targetGraphic = target.GetComponent<Graphic>();

            if (!_eventInfos.IsNullOrEmpty())
            {
                EventTrigger eventTrigger = _eventTarget.GetComponent<EventTrigger>();
                if (!eventTrigger)
                {
                    eventTrigger = _eventTarget.AddComponent<EventTrigger>();
                }

                foreach (EventInfo info in _eventInfos)
                {
                    EventTrigger.Entry entry = null;

                    // An existing entry for the same event type is extended rather than
                    // duplicated, so several EventInfos with one eventID all attach to a single
                    // entry.
                    foreach (EventTrigger.Entry _entry in eventTrigger.triggers)
                    {
                        if (_entry.eventID == info.eventID)
                        {
                            entry = _entry;
                            break;
                        }
                    }

                    if (entry == null)
                    {
                        entry = new EventTrigger.Entry();
                        entry.eventID = info.eventID;
                        eventTrigger.triggers.Add(entry);
                    }

                    // Each foreach iteration has its own info variable, so every listener tweens
                    // to its own entry's color rather than the last one's.
                    entry.callback.AddListener((eventData) => Play(info.color));
                }
            }
        }
        #endregion

        #region /* --- Methods --- */
        /// <summary>
        /// 주어진 색상을 설정한다.
        /// </summary>
        public void SetColor(Color color)
        {
            if (_targetGraphic)
            {
                _targetGraphic.color = color;
            }
        }

        /// <summary>
        /// 주어진 색상으로 애니메이션을 실행한다.
        /// </summary>
        public void Play(Color color)
        {
            _targetColor = color;
            Play();
        }

        public void Play(Color color, float runtime)
        {
            this.runtime = runtime;
            Play(color);
        }
        #endregion

        #region /* --- Coroutine --- */
        protected override IEnumerator AnimationPlayer()
        {
            if (!_targetGraphic)
            {
                yield break;
            }

            float time = 0;
            Color current = _targetGraphic.color;
            // gap and current are captured once, so the color moves linearly from the start to the
            // target, and a change to _targetColor mid-run does not alter this run's gap.
            Color gap = _targetColor - current;

            while (player != null && current != _targetColor)
            {
                // From black to white with runtime 2 at 0.5 s per frame, time rises by 0.25 per
                // frame, and on the fourth frame progress reaches 1 and the color is set to white.
                time += Time.deltaTime / runtime;
                float progress = Mathf.Lerp(0, 1, time);
                SetColor(current + (gap * progress));
                if (progress >= 1)
                {
                    break;
                }
                yield return null;
            }
        }
        #endregion
    }
}
