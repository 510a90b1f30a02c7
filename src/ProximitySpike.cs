/*
 * Each physics step, moves the spike up to height above its start while activated and back down
 * otherwise. Non-trigger colliders that enter are tracked. The first player entry while the spike
 * is lowered kills the player, launches the ragdoll, plays a sound and raises the spike. When
 * every tracked collider has left and returnAfter is set, the spike lowers again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ProximitySpike : MonoBehaviour
{
    public Transform spike;
    public float height = 3;
    public float upSpeed = 15;
    public float downSpeed = 3;
    public bool returnAfter = true;
    public float launchForce = 1000f;
    public AudioSource aud;
	public UnityEvent onSpike;

    private bool activated;
    private Vector3 downPos;
    private Vector3 upPos;
    /// <summary>
    /// Each overlapping non-trigger collider is held once, so the spike only drops after all of
    /// them have left, not just the player.
    /// </summary>
    List<Collider> inRange = new List<Collider>();

    private void Start()
    {
        downPos = spike.position;
        upPos = spike.position + Vector3.up * height;
    }

    private void FixedUpdate()
    {
        if (activated)
        {
            spike.position = Vector3.MoveTowards(spike.position, upPos, upSpeed * Time.fixedDeltaTime);
        }
        else
        {
            spike.position = Vector3.MoveTowards(spike.position, downPos, downSpeed * Time.fixedDeltaTime);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Trigger colliders never enter the list, so they neither raise the spike nor keep it up.
        if (other.isTrigger) return;
        if (!inRange.Contains(other))
        {
            inRange.Add(other);
            // A raised spike still tracks colliders that enter but kills nobody until it has been
            // lowered.
            if (!activated)
            {
                PlayerController pl = other.GetComponent<PlayerController>();
                if (pl)
                {
	                onSpike.Invoke();
                    pl.Kill();
                    pl.ragdoll.AddExplosionForce(transform.position, launchForce, 5);
                    activated = true;
                    aud.Play();
                }
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        // Only listed colliders count here, so exits of trigger colliders and of unlisted
        // colliders change nothing.
        if (inRange.Contains(other))
        {
            inRange.Remove(other);
            if (activated && inRange.Count == 0)
            {
                if (returnAfter)
                {
                    activated = false;
                }
            }
        }
    }
}
