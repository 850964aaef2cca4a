using UnityEngine;

namespace Evrerel.Sky
{
    /// <summary>
    /// Star trails: the stars drawn stretched along the arc the sky turns in a while.
    /// </summary>
    public class StarTrails : MonoBehaviour
    {
        public Material material;

        float tailAngle;

        /// <summary>
        /// Degrees of the sky's turn along a trail; at 0 there are no trails.
        /// </summary>
        public float TailAngle
        {
            get { return tailAngle; }
            set
            {
                tailAngle = value;
                if (material != null)
                    material.SetFloat("_TailAngle", value);
                gameObject.SetActive(value != 0);
            }
        }
    }
}
