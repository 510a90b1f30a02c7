/*
 * Sets the animator's trip flag and shows the tripper object while a player collider is inside
 * this trigger, and clears both when it leaves.
 */
using UnityEngine;

public class TripTree : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private Tripper tripper;

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerController>())
        {
            anim.SetBool("trip", true);
            tripper.gameObject.SetActive(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PlayerController>() != null)
        {
            anim.SetBool("trip", false);
            tripper.gameObject.SetActive(false);
        }
    }
}
