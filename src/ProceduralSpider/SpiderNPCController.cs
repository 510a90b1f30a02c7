using UnityEngine;

namespace ProceduralSpider {
    /// <summary>
    /// Walks the spider over the ground toward followTarget, turning to face it; height is left to
    /// physics.
    /// </summary>
    public class SpiderNPCController : MonoBehaviour
    {
        public Transform followTarget;
        public float speed = 1.5f;
        public float turnSpeed = 360f;

        private void FixedUpdate()
        {
            if (followTarget == null) return;
            Vector3 toTarget = followTarget.position - transform.position;
            toTarget.y = 0;
            if (toTarget.sqrMagnitude < 0.0001f) return;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTarget), turnSpeed * Time.fixedDeltaTime);
            transform.position += Vector3.ClampMagnitude(toTarget, speed * Time.fixedDeltaTime);
        }
    }
}
