using UnityEngine;

namespace ProceduralSpider {
    class UtilityFunctions
    {
        /// <summary>
        /// Returns the scale of the parent collider, or 1 (no scale) if there is no parent collider.
        /// </summary>
        public static float GetParentColliderScale(Transform transform)
        {
            Collider collider = transform.GetComponentInParent<Collider>();

            // A position is on the parent collider, return its scale
            if (collider != null)
            {
                Vector3 scale = collider.bounds.size;
                // Uses the largest world-space bounds axis, so a 2 x 0.5 x 3 collider gives 3. The
                // collider may sit on this transform itself.
                return Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
            }


            // No parent collider, return no scale
            return 1f;
        }
    }
}
