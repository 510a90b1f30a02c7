/*
 * Wraps a PuppetMaster ragdoll: RagdollIn sets the puppet to its Dead state, and the force methods
 * apply one impulse to every listed rigidbody.
 */
using RootMotion.Dynamics;
using UnityEngine;

public class DeathRagdoll : MonoBehaviour
{

    public PuppetMaster puppet;
    public Rigidbody[] rigidbodies;
    public void RagdollIn()
    {
        puppet.state = PuppetMaster.State.Dead;
    }

    public void AddForce(Vector3 force)
    {
        foreach (var r in rigidbodies)
        {
            // VelocityChange ignores mass, so every body gets the same velocity change.
            r.AddForce(force, ForceMode.VelocityChange);
        }
    }

    public void AddExplosionForce(Vector3 source, float force, float radius)
    {
        foreach (var r in rigidbodies)
        {
            r.AddExplosionForce(force, source, radius, 1f);
        }
    }
}
