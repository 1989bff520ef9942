/*
 * Toggles a private flag on each Expand call and pushes it to the same object's Animator as its
 * "expanded" bool.
 */
using UnityEngine;

namespace DanielLochner.Assets.SimpleScrollSnap
{
    public class ExpandInformation : MonoBehaviour
    {
        #region Fields
        private bool expanded;
        #endregion

        #region Methods
        public void Expand()
        {
            expanded = !expanded;
            GetComponent<Animator>().SetBool("expanded", expanded);
        }
        #endregion
    }
}
