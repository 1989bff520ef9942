/*
 * Shared UI constants: preset colors and path strings for prefabs and the RoundImage shader.
 */
using UnityEngine;

namespace DormeTix.Unity.Engine.UI 
{
    public static class UIDefine {
        
        /// <summary>
        /// Colors are built from 0 to 255 channel values divided by 255; this one is white with
        /// zero alpha.
        /// </summary>
        public static readonly Color COLOR_INVISIBIE = new Color(1f,1f,1f, 0f);
        public static readonly Color COLOR_GRAY_50 = new Color(50 / 255f, 50 / 255f, 50 / 255f, 1f);
        public static readonly Color COLOR_GRAY_100 = new Color(100 / 255f, 100 / 255f, 100 / 255f, 1f);
        public static readonly Color COLOR_GRAY_150 = new Color(150 / 255f, 150 / 255f, 150 / 255f, 1f);
        public static readonly Color COLOR_GRAY_200 = new Color(200 / 255f, 200 / 255f, 200 / 255f, 1f);
        public static readonly Color COLOR_INFO = new Color(75 / 255f, 150 / 255f, 1f, 1f);
        public static readonly Color COLOR_WARNING = new Color(1f, 191 / 255f, 0f, 1f);
        public static readonly Color COLOR_ERROR = new Color(1, 100 / 255f, 130 / 255f, 1f);
        public static readonly Color COLOR_SUCCESS = new Color(64 / 255f, 191 / 255f, 74 / 255f, 1f);
        /// <summary>
        /// Holds the same color value as COLOR_ERROR.
        /// </summary>
        public static readonly Color COLOR_FAIL = COLOR_ERROR;

        public static readonly string PATH_PREFAB_DIALOG_BASE = "DormeTix/Prefabs/Blocker";

        public static readonly string PATH_PREFAB_PROGRESSBAR = "DormeTix/Prefabs/ProgressBar";

        public static readonly string PATH_PREFAB_TOAST = "DormeTix/Prefabs/Toast";

        /// <summary>
        /// RoundImage passes this to Shader.Find and compares it with the material's shader name,
        /// so it must match the shader's declared name.
        /// </summary>
        public static readonly string PATH_SHADER_UI_ROUNDIMAGE = "DormeTix/Unity/Shader/UI/RoundImage";
        
    }
}
