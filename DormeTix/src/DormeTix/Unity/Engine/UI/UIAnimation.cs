/*
 * Runs a coroutine supplied by a subclass as a restartable animation on a target object, and Awake
 * makes the component's own GameObject the target when none is set. Play stops any run in
 * progress, takes a fresh enumerator from AnimationPlayer and drives it through the Playing
 * wrapper, which is started as a coroutine. player holds the current animation enumerator and
 * _running holds the wrapper. The wrapper keeps stepping only while player still refers to its own
 * enumerator, so Stop or a newer Play ends an older wrapper.
 */
using System.Collections;
using UnityEngine;

namespace DormeTix.Unity.Engine.UI
{
    /// <summary>
    /// UI 애니메이션 기본 클래스
    /// </summary>
    public abstract class UIAnimation : MonoBehaviour
    {
        #region /* --- Editable --- */
        [Header("애니메이션 대상")]
        [SerializeField]
        private GameObject _target;

        [Header("애니메이션 실행 시간")]
        [FloatMin(0)]
        [SerializeField]
        private float _runtime = 0.2f;
        #endregion

        #region /* --- Private --- */
        /// <summary>
        /// Keeps the wrapper enumerator so that Stop can hand the same instance to StopCoroutine.
        /// </summary>
        private IEnumerator _running;
        #endregion

        #region /* --- Property --- */
        public GameObject target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
            }
        }

        public float runtime
        {
            get
            {
                return _runtime;
            }
            set
            {
                _runtime = value;
            }
        }

        /// <summary>
        /// 실행 중인 애니메이션. 멈추면 null
        /// </summary>
        protected IEnumerator player { get; private set; }

        public bool isPlaying
        {
            get
            {
                return player != null;
            }
        }
        #endregion

        #region /* --- Override --- */
        protected virtual void Awake()
        {
            // 대상이 없으면 자기 자신
            if (!_target)
            {
                _target = gameObject;
            }
        }

        protected virtual void Start()
        {
        }
        #endregion

        #region /* --- Methods --- */
        /// <summary>
        /// 애니메이션을 처음부터 실행한다.
        /// </summary>
        public void Play()
        {
            // Halts the previous wrapper and clears player, so an older Playing loop can no longer
            // match it.
            Stop();
            player = AnimationPlayer();
            _running = Playing(player);
            // A null result means no coroutine was started, so player is cleared and isPlaying
            // reports false.
            if (StartCoroutine(_running) == null)
            {
                player = null;
            }
        }

        /// <summary>
        /// 애니메이션을 멈춘다.
        /// </summary>
        public void Stop()
        {
            if (_running != null)
            {
                StopCoroutine(_running);
                _running = null;
            }
            player = null;
        }
        #endregion

        #region /* --- Coroutine --- */
        /// <summary>
        /// Yields the animation's steps; each Play calls this once to get a fresh enumerator.
        /// </summary>
        protected abstract IEnumerator AnimationPlayer();

        private IEnumerator Playing(IEnumerator animation)
        {
            // The identity check ends this loop once Stop or another Play has replaced player,
            // even if the wrapper is stepped again afterwards.
            while (player == animation && animation.MoveNext())
            {
                yield return animation.Current;
            }

            // 끝난 실행만 정리한다.
            if (player == animation)
            {
                player = null;
                _running = null;
            }
        }
        #endregion
    }
}
