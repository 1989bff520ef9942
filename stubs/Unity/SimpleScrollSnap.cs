// Stand-in for the Simple Scroll-Snap asset's SimpleScrollSnap component: the one member its examples call.
using UnityEngine;

namespace DanielLochner.Assets.SimpleScrollSnap
{
    public class SimpleScrollSnap : MonoBehaviour
    {
        /// <summary>The scroll velocity of the snap's content, in units per second.</summary>
        public Vector2 Velocity { get; set; }
    }
}
