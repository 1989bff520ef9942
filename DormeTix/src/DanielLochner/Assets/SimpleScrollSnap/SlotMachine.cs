/*
 * Spin adds an upward push to each SimpleScrollSnap's Velocity, drawing a separate random integer
 * from 2500 to 4999 for every slot.
 */
using UnityEngine;

namespace DanielLochner.Assets.SimpleScrollSnap
{
    public class SlotMachine : MonoBehaviour
    {
        #region Fields
        [SerializeField] private SimpleScrollSnap[] slots;
        #endregion

        #region Methods
        public void Spin()
        {
            foreach (SimpleScrollSnap slot in slots)
            {
                slot.Velocity += Random.Range(2500, 5000) * Vector2.up;
            }
        }
        #endregion
    }
}
