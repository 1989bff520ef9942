/*
 * Turns the object about its own up axis every frame at rotationSpeed degrees per second, scaled
 * by Time.deltaTime.
 */
using UnityEngine;

namespace DanielLochner.Assets.SimpleScrollSnap
{
    public class Rotator : MonoBehaviour
    {
        #region Fields
        [SerializeField] private float rotationSpeed;
        #endregion

        #region Methods
        private void Update()
        {
            transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
        }
        #endregion
    }
}
