/*
 * Kills the first player to enter this trigger and fires onDamage just before; hasHit makes later
 * entries do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class Damager : MonoBehaviour
{
    public UnityEvent onDamage;

    bool hasHit;
    private void OnTriggerEnter(Collider other)
    {
        var player = other.GetComponent<PlayerController>();
        if (player != null && !hasHit)
        {
            onDamage.Invoke();
            player.Kill();
            hasHit = true;
        }
    }
}
