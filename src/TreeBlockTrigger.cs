/*
 * Turns the named block on in the tree blocker while the player is inside this trigger and off
 * when they leave. Both calls are skipped while the component is disabled.
 */
using UnityEngine;

public class TreeBlockTrigger : MonoBehaviour
{
    public TreeBlocker tree;
    public string blockName;

    private void OnTriggerEnter(Collider other)
    {
        if (enabled)
        {
            if (other.GetComponent<PlayerController>())
            {
                tree.SetBlock(blockName, true);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (enabled)
        {
            if (other.GetComponent<PlayerController>())
            {
                tree.SetBlock(blockName, false);
            }
        }
    }
}
