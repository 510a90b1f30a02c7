/*
 * After startDelay, loops a fall-and-rise animation forever and fires onHitGround 0.1 seconds into
 * each fall. While the player is inside the trigger, separate fallen and raised durations are
 * used. The choice is read again at the start of every phase, so entering or leaving takes effect
 * on the next phase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PalmTreeCycle : MonoBehaviour
{

    [SerializeField] private float startDelay = 0.1f;
    [SerializeField] private float fallenTime = 0.7f;
    [SerializeField] private float raisedTime = 1.2f;
    [SerializeField] private float inRangeFallenTime = 0.7f;
    [SerializeField] private float inRangeRaisedTime = 1.2f;
    [SerializeField] private Animator anim;
    [SerializeField] public UnityEvent onHitGround;

    private bool inRange;

    private void Start()
    {
        StartCoroutine(DoCycle());
    }

    private IEnumerator DoCycle()
    {
        yield return new WaitForSeconds(startDelay);
        while (true)
        {
            anim.SetBool("fallen", true);
            yield return new WaitForSeconds(0.1f);
            onHitGround.Invoke();
            // The 0.1 seconds already waited is subtracted so the fallen phase lasts its set time
            // in total: a 0.7 setting gives 0.1 then 0.6.
            yield return new WaitForSeconds((inRange ? inRangeFallenTime : fallenTime) - 0.1f);
            anim.SetBool("fallen", false);
            yield return new WaitForSeconds((inRange ? inRangeRaisedTime : raisedTime));
        }
    }

    /// <summary>
    /// inRange is one flag with no count, so any player exit clears it.
    /// </summary>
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
        }
    }
}
