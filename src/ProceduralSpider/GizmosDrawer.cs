using UnityEngine;

namespace ProceduralSpider {
    /// <summary>
    /// Draws cast shapes with Gizmos, for the casts' Draw calls.
    /// </summary>
    public static class GizmosDrawer
    {
        public static void DrawLine(Vector3 from, Vector3 to, Color col)
        {
            Gizmos.color = col;
            Gizmos.DrawLine(from, to);
        }

        /// <summary>
        /// Draws the swept sphere as the sphere at each of sections + 1 steps between the ends, and
        /// the line joining them.
        /// </summary>
        public static void DrawSphereRay(Vector3 from, Vector3 to, float radius, int sections, Color col)
        {
            DrawLine(from, to, col);
            for (int i = 0; i <= sections; i++)
            {
                Gizmos.DrawWireSphere(Vector3.Lerp(from, to, i / (float)sections), radius);
            }
        }
    }
}
