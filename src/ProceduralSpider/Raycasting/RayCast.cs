/*
 * The straight-line form of Cast. Each query runs a Physics raycast from origin along
 * GetDirection() for GetDistance(), filtered by the layer mask, and ignores triggers unless told
 * otherwise.
 */
using UnityEngine;

namespace ProceduralSpider.Raycasting {
    public class RayCast : Cast
    {
        /// <summary>
        /// Takes either two endpoints or a direction and distance. The base class derives the rest
        /// from these.
        /// </summary>
        public RayCast(Vector3 origin, Vector3 end) : base(origin, end) { }
        public RayCast(Vector3 origin, Vector3 direction, float distance) : base(origin, direction, distance) { }

        public override bool CastRay(out RaycastHit hitInfo, LayerMask layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore)
        {
            return Physics.Raycast(origin, GetDirection(), out hitInfo, GetDistance(), layerMask, q);
        }

        public override RaycastHit[] CastRayAll(LayerMask layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore)
        {
            return Physics.RaycastAll(origin, GetDirection(), GetDistance(), layerMask, q);
        }

        public override int CastRayAllNonAlloc(LayerMask layerMask, RaycastHit[] hitInfo, QueryTriggerInteraction q = QueryTriggerInteraction.Ignore)
        {
            // Returns how many hits were written into the caller's buffer. Hits beyond its length
            // are dropped.
            return Physics.RaycastNonAlloc(origin, GetDirection(), hitInfo, GetDistance(), layerMask, q);
        }

        public override void Draw(Color col) {
            // Draws the cast as a line from origin to end.
            GizmosDrawer.DrawLine(origin, end, col);
        }
    }
}
