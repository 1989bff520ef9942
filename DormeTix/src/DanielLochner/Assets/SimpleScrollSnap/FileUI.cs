/*
 * Recolors a row's four text labels from its toggle: Awake subscribes a listener that paints all
 * four white while the toggle is on and black while it is off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DanielLochner.Assets.SimpleScrollSnap
{
	public class FileUI : MonoBehaviour
	{
		#region Fields
		[SerializeField] private Toggle toggle;
		[Space]
		[SerializeField] private Text nameText;
		[SerializeField] private Text dateModifiedText;
		[SerializeField] private Text sizeText;
		[SerializeField] private Text kindText;
		#endregion

		#region Methods
		private void Awake()
		{
			toggle.onValueChanged.AddListener((bool isOn) => nameText.color = dateModifiedText.color = sizeText.color = kindText.color = (isOn) ? Color.white : Color.black);
		}
		#endregion
	}
}
