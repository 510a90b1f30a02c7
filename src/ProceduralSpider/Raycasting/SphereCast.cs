/*
 * The sphere-swept form of Cast. It runs the same three queries as RayCast but sweeps a sphere of
 * radius from origin along GetDirection() for GetDistance().
 */
using UnityEngine;

namespace ProceduralSpider.Raycasting {
    public class SphereCast : Cast
    {
        /// <summary>
        /// Radius of the swept sphere, in world units.
        /// </summary>
        public float radius;

        public SphereCast(Vector3 origin, Vector3 end, float radius) : base(origin, end) { 
            this.radius = radius;
        }
        public SphereCast(Vector3 origin, Vector3 direction, float distance, float radius) : base(origin, direction, distance) { 
            this.radius = radius;
        }

        public override bool CastRay(out RaycastHit hitInfo, LayerMask layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore)
        {
            // Physics.SphereCast does not report colliders the sphere already overlaps at origin.
            return Physics.SphereCast(origin, radius, GetDirection(), out hitInfo, GetDistance(), layerMask, q);
        }

        public override RaycastHit[] CastRayAll(LayerMask layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore)
        {
            return Physics.SphereCastAll(origin, radius, GetDirection(), GetDistance(), layerMask, q);
        }

        public override int CastRayAllNonAlloc(LayerMask layerMask, RaycastHit[] hitInfo, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore)
        {
            // Like RayCast's version, this fills the caller's buffer and returns the hit count.
            return Physics.SphereCastNonAlloc(origin, radius, GetDirection(), hitInfo, GetDistance(), layerMask, q);
        }

        public override void Draw(Color col) {
            // Draws the swept sphere along the segment from origin to end.
            GizmosDrawer.DrawSphereRay(origin, end, radius, 5, col);
        }
    }
}
