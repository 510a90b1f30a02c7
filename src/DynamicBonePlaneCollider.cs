/*
 * A plane collider for bone particles. Prepare caches a plane through m_Center whose normal is the
 * transform axis chosen by m_Direction. Collide moves a particle that lies on the excluded side
 * back onto that plane.
 */
using UnityEngine;

[AddComponentMenu("Dynamic Bone/Dynamic Bone Plane Collider")]
public class DynamicBonePlaneCollider : DynamicBoneColliderBase
{
    Plane m_Plane;

    void OnValidate()
    {
    }

    public override void Prepare()
    {
        Vector3 normal = Vector3.up;
        // Any other direction value keeps world up as the normal.
        switch (m_Direction)
        {
            case Direction.X:
                normal = transform.right;
                break;
            case Direction.Y:
                normal = transform.up;
                break;
            case Direction.Z:
                normal = transform.forward;
                break;
        }
        Vector3 point = transform.TransformPoint(m_Center);
        m_Plane.SetNormalAndPosition(normal, point);
    }

    /// <summary>
    /// Uses the plane from the last Prepare call, so Prepare must run after the transform moves.
    /// Outside corrects negative distances and the other bound corrects positive ones: a distance
    /// of -0.2 moves the particle 0.2 along the normal, exactly onto the plane.
    /// </summary>
    public override bool Collide(ref Vector3 particlePosition, float particleRadius)
    {
        float distance = m_Plane.GetDistanceToPoint(particlePosition);
        if (m_Bound == Bound.Outside)
        {
            if (distance < 0.0f)  // Particle is inside the plane.
            {
                particlePosition -= m_Plane.normal * distance;
                return true;
            }
        }
        else
        {
            if (distance > 0.0f)  // Particle is inside the plane.
            {
                particlePosition -= m_Plane.normal * distance;
                return true;
            }
        }
        return false;
    }

    void OnDrawGizmosSelected()
    {
        if (!enabled)
            return;

        // Rebuilding the plane here makes the gizmo follow the current transform, and the line
        // drawn is the normal at unit length.
        Prepare();

        if (m_Bound == Bound.Outside)
            Gizmos.color = Color.yellow;
        else
            Gizmos.color = Color.magenta;
        Vector3 position = transform.TransformPoint(m_Center);
        Gizmos.DrawLine(position, position + m_Plane.normal);
    }
}
