/*
 * Fires onTrigger when the player enters, or when any collider enters if triggeredByNonPlayer is
 * set. With disableAfter, the component disables itself so it fires only once. The enabled check
 * matters because Unity still delivers trigger messages to disabled components.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleTriggerEvent : MonoBehaviour
{
    public UnityEvent onTrigger;
	public bool disableAfter = true;
    public bool triggeredByNonPlayer;

    private void OnTriggerEnter(Collider other)
    {
        if (enabled)
        {
            if (triggeredByNonPlayer || other.GetComponent<PlayerController>())
            {
                onTrigger.Invoke();
                if (disableAfter)
                {
                    enabled = false;
                }
            }
        }
    }
}
