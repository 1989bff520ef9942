/*
 * Declares field attributes that carry a lower bound as a float, Vector3 or Vector4; each
 * constructor stores its arguments through a write-only min setter into a private field. As Unity
 * PropertyAttributes they can be paired with a PropertyDrawer, and AlphaAnimation marks its target
 * alpha with FloatMin(0).
 */
using UnityEngine;

namespace DormeTix.Unity.Engine
{
    /// <summary>
    /// Only the float version limits itself to fields and to one use per field.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class FloatMinAttribute : PropertyAttribute
    {
        private float _min;

        public float min
        {
            set
            {
                _min = value;
            }
        }

        public FloatMinAttribute(float min)
        {
            this.min = min;
        }
    }

    public class Vector3MinAttribute : PropertyAttribute
    {
        private Vector3 _min;

        public Vector3 min
        {
            set
            {
                _min = value;
            }
        }

        public Vector3MinAttribute(float minX, float minY, float minZ)
        {
            this.min = new Vector3(minX, minY, minZ);
        }
    }

    public class Vector4MinAttribute : PropertyAttribute
    {
        private Vector4 _min;

        public Vector4 min
        {
            set
            {
                _min = value;
            }
        }

        public Vector4MinAttribute(float minX, float minY, float minZ, float minW)
        {
            this.min = new Vector4(minX, minY, minZ, minW);
        }
    }
}
