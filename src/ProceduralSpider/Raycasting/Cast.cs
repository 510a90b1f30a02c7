using UnityEngine;

namespace ProceduralSpider.Raycasting {
    /// <summary>
    /// A cast from origin to end; subclasses choose the shape that is swept along it.
    /// </summary>
    public abstract class Cast
    {
        public Vector3 origin;
        public Vector3 end;

        protected Cast(Vector3 origin, Vector3 end)
        {
            this.origin = origin;
            this.end = end;
        }

        /// <summary>
        /// The direction is normalized, so distance alone sets the length: direction (0,0,2) with
        /// distance 5 gives end = origin + (0,0,5).
        /// </summary>
        protected Cast(Vector3 origin, Vector3 direction, float distance) : this(origin, origin + direction.normalized * distance) { }

        /// <summary>
        /// Gives the zero vector when end equals origin.
        /// </summary>
        public Vector3 GetDirection() => (end - origin).normalized;

        public float GetDistance() => Vector3.Distance(origin, end);

        public abstract bool CastRay(out RaycastHit hitInfo, LayerMask layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore);
        public abstract RaycastHit[] CastRayAll(LayerMask layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore);
        public abstract int CastRayAllNonAlloc(LayerMask layerMask, RaycastHit[] hitInfo, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore);
        public abstract void Draw(Color col);
    }
}
