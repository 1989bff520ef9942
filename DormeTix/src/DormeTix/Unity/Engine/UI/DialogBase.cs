using UnityEngine;

namespace DormeTix.Unity.Engine.UI
{
    /// <summary>
    /// 다이얼로그 기본 클래스
    /// </summary>
    public class DialogBase : MonoBehaviour
    {
        /// <summary>
        /// 다이얼로그를 보여준다.
        /// </summary>
        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// 다이얼로그를 닫는다.
        /// </summary>
        public virtual void Dismiss()
        {
            gameObject.SetActive(false);
        }
    }
}
