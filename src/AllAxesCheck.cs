/*
 * Fires onAllAxesBroken once, when the active save's broken-axe count reaches the player's axe
 * count, but only while the player is outside this trigger. Leaving the trigger runs the check
 * again.
 */
using UnityEngine;
using UnityEngine.Events;

public class AllAxesCheck : MonoBehaviour
{
    public UnityEvent onAllAxesBroken;

    private bool inRange;
    private bool activated;
    void Start()
    {
        Check();
        if (SceneStuff.inst != null)
        {
            SceneStuff.inst.allAxesCheck = this;
        }
    }

    public void Check()
    {
        // activated latches after the first invoke, so later calls do nothing. For example, with 5
        // axes, 5 recorded breaks fires and 4 does not.
        if (!activated && !inRange && PlayerData.activeFile.axesBroken.Count >= PlayerController.instance.axes.Length)
        {
            onAllAxesBroken.Invoke();
            activated = true;
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerController>())
        {
            inRange = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PlayerController>())
        {
            inRange = false;
            Check();
        }
    }
}
