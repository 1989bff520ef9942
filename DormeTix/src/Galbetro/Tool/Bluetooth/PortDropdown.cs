using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galbetro.Tool.Bluetooth
{
    /// <summary>
    /// 업데이트 가능한 드롭다운
    /// </summary>
    public class PortDropdown : TMP_Dropdown
    {
        /// <summary>
        /// 드롭다운 리스트 생성 시
        /// </summary>
        public UnityEvent onItemsCreate { get; } = new UnityEvent();

        /// <summary>
        /// 드롭다운 리스트 소멸 시
        /// </summary>
        public UnityEvent onItemsDestroy { get; } = new UnityEvent();

        /// <summary>
        /// 드롭다운 선택 버튼 클릭시
        /// </summary>
        public UnityEvent onPointerClick { get; } = new UnityEvent();

        /// <summary>
        /// 드롭다운 리스트 생성
        /// </summary>
        protected override GameObject CreateDropdownList(GameObject template)
        {
            // Fires before the base builds the list, so listeners run while the list does not
            // exist yet.
            onItemsCreate?.Invoke();

            // 리스트 생성
            return base.CreateDropdownList(template);
        }

        /// <summary>
        /// 드롭다운 리스트 소멸
        /// </summary>
        protected override void DestroyDropdownList(GameObject dropdownList)
        {
            // Fires before the base tears the list down.
            onItemsDestroy?.Invoke();

            // 리스트 소멸
            base.DestroyDropdownList(dropdownList);
        }

        /// <summary>
        /// 드롭다운 선택 버튼 클릭시
        /// </summary>
        public override void OnPointerClick(PointerEventData pointerEventData)
        {
            // Listeners run first, so options they add during the delay appear in the list when it
            // opens.
            onPointerClick?.Invoke();

            // 잠시 뒤 보여지게
            StartCoroutine(ShowAfterDelay());

            // Waits 0.1 seconds of scaled time before the base opens the list.
            IEnumerator ShowAfterDelay()
            {
                // 0.1초 텀을 줘서 드롭다운이 열리도록 함
                yield return new WaitForSeconds(.1f);
                base.OnPointerClick(pointerEventData);
            }
        }

        /// <summary>
        /// 포트명을 추가한다.
        /// </summary>
        public void AddPortName(string portName)
        {
            // Null or empty names are ignored.
            if (string.IsNullOrEmpty(portName))
            {
                return;
            }
            Debug.Log(portName);

            // 이미 목록에 있는지 확인
            foreach (OptionData option in options)
            {
                // The match is exact and case-sensitive, so a name already listed is never added
                // twice.
                if (!string.IsNullOrEmpty(option.text) && option.text == portName)
                {
                    // 이미 존재하면 추가하지 않음
                    return;
                }
            }

            // 새로운 옵션 추가
            options.Add(new OptionData(portName));
        }
    }
}
