/*
 * Applies a per-platform screen resolution and full-screen mode from guides set in the inspector,
 * and offers static helpers that change them directly. On Start, when any guide exists, Refresh
 * finds the first guide for the running platform and passes its size and flag to Resize. Every
 * Resize overload ends in Screen.SetResolution, and the overloads without a full-screen argument
 * keep the current Screen.fullScreen value.
 */
using System;
using UnityEngine;
using DormeTix.CSharp.System;
using DormeTix.CSharp.System.Collections;

namespace DormeTix.Unity.Engine
{
    public sealed class Display : MonoBehaviour
    {
        /// <summary>
        /// 디스플레이 정보를 가지는 가이드 배열
        /// </summary>
        [SerializeField]
        private Guide[] m_Guide;

        private void Start()
        {
            if (m_Guide != null && m_Guide.Length > 0)
            {
                Refresh();
            }
        }

        /// <summary>
        /// 디스플레이 정보를 새로고침 한다.
        /// </summary>
        public void Refresh()
        {
            // m_Guide must be non-null here, which Start checks before calling; the first matching
            // guide wins, later guides for the same platform are ignored, and with no match the
            // display is left unchanged.
            foreach (Guide guide in m_Guide)
            {
                if (Application.platform.Equals(guide.platform))
                {
                    Resize(guide.size, guide.isFull);
                    break;
                }
            }
        }

        /// <summary>
        /// 주어진 크기로 디스플레이를 설정한다. 현재 전체화면 여부를 유지한다.
        /// </summary>
        public static void Resize(Vector2Int size)
        {
            Resize(size.x, size.y, Screen.fullScreen);
        }

        /// <summary>
        /// 주어진 크기로 디스플레이를 설정한다.
        /// </summary>
        public static void Resize(Vector2Int size, bool isFull)
        {
            Resize(size.x, size.y, isFull);
        }

        public static void Resize(int width, int height)
        {
            Resize(width, height, Screen.fullScreen);
        }

        public static void Resize(int width, int height, bool isFull)
        {
            Screen.SetResolution(width, height, isFull);
        }

        /// <summary>
        /// 디스플레이를 전체화면으로 변경한다.
        /// </summary>
        public static void FullScreen(bool isFull)
        {
            Screen.fullScreen = isFull;
        }

        /// <summary>
        /// One platform's display preset, read-only outside the inspector; an unedited entry means
        /// WindowsPlayer at 1920 by 1080, windowed, since m_IsFull defaults to false.
        /// </summary>
        [Serializable]
        private sealed class Guide
        {
            [SerializeField]
            private bool m_IsFull;

            [SerializeField]
            private RuntimePlatform m_Platform = RuntimePlatform.WindowsPlayer;


            [SerializeField]
            private Vector2Int m_Size = new Vector2Int(1920, 1080);

            public RuntimePlatform platform
            {
                get
                {
                    return m_Platform;
                }
            }

            public Vector2Int size
            {
                get
                {
                    return m_Size;
                }
            }

            public bool isFull
            {
                get
                {
                    return m_IsFull;
                }
            }
        }
    }
}
