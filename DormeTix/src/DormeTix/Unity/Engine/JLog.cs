/*
 * Writes tagged debug lines to the Unity console, prefixing each with JLog and the calling
 * object's type name.
 */
using System.Text;
using UnityEngine;

namespace DormeTix.Unity.Engine
{
    public static class JLog
    {
        private static readonly bool DebugMode = true;

        /// <summary>
        /// DebugMode is true, so this returns true for any argument and the debugMode flag does not
        /// suppress output.
        /// </summary>
        private static bool IsDebugMode(bool debugMode)
        {
            return debugMode || DebugMode;
        }

        public static void Debug(object obj, bool debugMode, params string[] msg)
        {
            if (IsDebugMode(debugMode))
            {
                UnityEngine.Debug.Log(Combine(obj?.GetType().Name, msg));
            }
        }

        /// <summary>
        /// For type Caller and parts "a", "b" the result is "JLog: Caller: ab": parts join with no
        /// separator, null or empty parts are skipped, a missing subTag drops its segment, and a
        /// null or empty msg gives an empty string.
        /// </summary>
        private static string Combine(string subTag = null, params string[] msg)
        {
            if (msg == null || msg.Length <= 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            // JLog 태그
            sb.Append(nameof(JLog));
            sb.Append(": ");

            if (!string.IsNullOrEmpty(subTag))
            {
                // 추가 태그 처리
                sb.Append(subTag);
                sb.Append(": ");
            }

            foreach (string message in msg)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    sb.Append(message);
                }
            }

            return sb.ToString();
        }
    }
}
