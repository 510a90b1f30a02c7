// Stand-in for Dynamic Bone: the collider base class that DynamicBonePlaneCollider derives from.
using UnityEngine;

public abstract class DynamicBoneColliderBase : MonoBehaviour
{
    public enum Direction { X, Y, Z }
    public enum Bound { Outside, Inside }

    public Direction m_Direction = Direction.Y;
    public Vector3 m_Center = Vector3.zero;
    public Bound m_Bound = Bound.Outside;

    public virtual void Prepare()
    {
    }

    public abstract bool Collide(ref Vector3 particlePosition, float particleRadius);
}
