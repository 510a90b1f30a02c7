/*
 * Held axe that shatters. A swing opens a hit window from 0.1 s to 0.3 s after it. A trigger
 * contact with a masked layer inside that window records a Shatter break, hides the attached head
 * and frees the piece objects into the world. The axe stays held afterwards, and further swings
 * open no window.
 */
using System.Collections;
using UnityEngine;

public class ShatterAxe : HeldAxe
{
    public GameObject[] axePieces;
    public GameObject attachedAxeHead;
    public bool breakOnHit;
    public LayerMask layerMask;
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
            PlayerData.activeFile.RecordAxeBreak(AxeType.Shatter);
            broken = true;
            attachedAxeHead.SetActive(false);
            // Unparenting each piece leaves it at its current world pose.
            foreach (GameObject piece in axePieces)
            {
                piece.SetActive(true);
                piece.transform.SetParent(null);
            }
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
