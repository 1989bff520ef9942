/*
 * Stretches a RectTransform to fill its parent: anchors span the whole parent rect, both offsets
 * and the anchored position are zeroed, and local scale is reset to one.
 */
using UnityEngine;

namespace DormeTix.Unity.Engine
{
    public static class RectTransformExtension
    {
        /// <summary>
        /// 주어진 RectTransform을 부모의 크기와 일치되도록 변경한다.
        /// </summary>
        public static void SetMatchParent(this RectTransform rectTransform)
        {
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.localScale = Vector3.one;
        }
    }
}
