/*
 * On creation, a player within radius of this object is killed and its ragdoll is pushed outward,
 * with the falloff radius set to twice the kill radius.
 */
using UnityEngine;

public class ExplosionRagdoll : MonoBehaviour
{
    [SerializeField] private float radius = 4f;
    [SerializeField] private float force = 1000f;

    private void Awake()
    {
        if (Vector3.Distance(transform.position, PlayerController.instance.transform.position) <= radius)
        {
            PlayerController.instance.Kill();
            PlayerController.instance.ragdoll.AddExplosionForce(transform.position, force, radius * 2f);
        }
    }
}
