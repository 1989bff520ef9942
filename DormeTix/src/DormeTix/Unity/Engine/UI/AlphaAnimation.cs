/*
 * Fades a target's CanvasGroup alpha toward a chosen value over runtime seconds as a UIAnimation.
 * Start finds or adds the CanvasGroup, the Play overloads set the target and optionally runtime
 * before calling Play(), and AnimationPlayer steps the alpha each frame.
 */
using System.Collections;
using UnityEngine;

namespace DormeTix.Unity.Engine.UI
{
    /// <summary>
    /// Alpha 값 애니메이션 클래스
    /// </summary>
    public class AlphaAnimation : UIAnimation
    {
        #region /* --- Editable --- */
        [Header("애니메이션의 목표값")]
        [FloatMin(0)]
        [SerializeField]
        protected float _targetAlpha;

        [SerializeField]
        private CanvasGroup _canvasGroup;
        #endregion

        #region /* --- Property --- */
        public float targetAlpha
        {
            get
            {
                return _targetAlpha;
            }
            set
            {
                _targetAlpha = value;
            }
        }

        public float currentAlpha
        {
            get
            {
                return _canvasGroup.alpha;
            }
        }
        #endregion

        #region /* --- Override --- */
        protected override void Start()
        {
            // Replaces any CanvasGroup assigned in the inspector with the target's own, adding one
            // if missing; before Start, SetAlpha does nothing unless one was assigned.
            _canvasGroup = target.GetComponent<CanvasGroup>();
            if (!_canvasGroup)
            {
                _canvasGroup = target.AddComponent<CanvasGroup>();
            }
        }
        #endregion

        #region /* --- Methods --- */
        /// <summary>
        /// 주어진 알파 값을 설정한다.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            if (_canvasGroup)
            {
                _canvasGroup.alpha = alpha;
            }
        }

        /// <summary>
        /// 주어진 알파 값으로 애니메이션을 실행한다.
        /// </summary>
        public void Play(float alpha)
        {
            _targetAlpha = alpha;
            Play();
        }

        public void Play(float alpha, float runtime)
        {
            // runtime is set before delegating so the run that Play starts uses the new duration.
            this.runtime = runtime;
            Play(alpha);
        }
        #endregion

        #region /* --- Coroutine --- */
        protected override IEnumerator AnimationPlayer()
        {
            if (!_canvasGroup)
            {
                yield break;
            }

            float time = 0;
            float current = _canvasGroup.alpha;
            // gap is fixed here, so changing targetAlpha mid-run does not redirect this run;
            // current stays the starting value, so the loop is skipped only when the start already
            // equals the target.
            float gap = _targetAlpha - current;

            while (player != null && current != _targetAlpha)
            {
                // With runtime 0.5 at 0.1 s per frame, time rises by 0.2 per frame and the fifth
                // frame sets the target; Lerp clamps time to 0..1.
                time += Time.deltaTime / runtime;
                float progress = Mathf.Lerp(0, 1, time);
                SetAlpha(current + (gap * progress));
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
