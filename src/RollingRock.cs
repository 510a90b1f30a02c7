/*
 * Tracks a player inside this trigger and sets their handsUp animator flag while they face the
 * rock, clearing it when they leave.
 */
using UnityEngine;

public class RollingRock : MonoBehaviour
{
    PlayerController playerInRange;
    
    private void OnTriggerEnter(Collider other)
    {
        PlayerController pc = other.GetComponent<PlayerController>();
        if (pc != null)
        {
            playerInRange = pc;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerController pc = other.GetComponent<PlayerController>();
        if (pc != null)
        {
            pc.anim.SetBool("handsUp", false);
            playerInRange = null;
        }
    }

    private void Update()
    {
        if (playerInRange)
        {
            // The direction to the rock is on the horizontal plane and not normalised, so the 0.3
            // threshold needs less facing as the distance grows.
            Vector3 dir = new Vector3(transform.position.x - playerInRange.transform.position.x, 0, transform.position.z - playerInRange.transform.position.z);
            float dot = Vector3.Dot(playerInRange.transform.forward, dir);
            playerInRange.anim.SetBool("handsUp", dot > 0.3f);
        }
    }
}
