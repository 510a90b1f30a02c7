/*
 * Held axe that breaks by bouncing. A swing opens a hit window from 0.1 s to 0.3 s after it. A
 * trigger contact with a masked layer inside that window detaches the axe and makes it a physics
 * body flung up and back from the player. It then records a Bounce break and destroys the axe 0.7
 * s later.
 */
using System.Collections;
using UnityEngine;

public class BounceAxe : HeldAxe
{
    public Rigidbody rb;
    public Collider[] colliders;
    public LayerMask layerMask;
    public float upwardSpeed = 10;
    public float backwardSpeed = 8;
    /// <summary>
    /// broken blocks both new swing windows and a second break.
    /// </summary>
    private bool broken;
    private bool swinging;

    public override bool Swing()
    {
        if (!broken)
        {
            StartCoroutine(ResetAfterTime());
        }
        return true;
    }

    IEnumerator ResetAfterTime()
    {
        yield return new WaitForSeconds(0.1f);
        swinging = true;
        yield return new WaitForSeconds(0.2f);
        swinging = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!broken && swinging && InLayerMask(other.gameObject.layer, layerMask))
        {
            broken = true;
            rb.isKinematic = false;
            transform.SetParent(null);
            PlayerController.instance.StopHoldingAxe(false);
            foreach (Collider c in colliders)
            {
                c.enabled = true;
            }
            rb.linearVelocity = Vector3.up * upwardSpeed - PlayerController.instance.transform.forward * backwardSpeed;
            PlayerData.activeFile.RecordAxeBreak(AxeType.Bounce);
            Destroy(gameObject, 0.7f);
        }
    }

    private bool InLayerMask(int layer, LayerMask mask)
    {
        // Create bitmask for our layer
        int layerBit = 1 << layer;

        // Check if our mask contains that bit
        return (mask.value & layerBit) != 0;
    }
}
