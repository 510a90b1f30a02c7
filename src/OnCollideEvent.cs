/*
 * Fires a serialized UnityEvent when a collision comes in fast enough; with onlyOnce set, the
 * first such hit also disables the component.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnCollideEvent : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;
    [SerializeField] private float minRelativeVelocity;
    [SerializeField] private UnityEvent onCollide;
    [SerializeField] private bool onlyOnce = true;
    private bool hit;

    private void OnCollisionEnter(Collision collision)
    {
        // With onlyOnce off, every fast enough collision fires; the hit flag only blocks repeats
        // when onlyOnce is on.
        if (!onlyOnce || !hit)
        {
            if (collision.relativeVelocity.magnitude >= minRelativeVelocity)
            {
                hit = true;
                onCollide.Invoke();
                if (onlyOnce)
                {
                    enabled = false;
                }
            }
        }
    }
}
