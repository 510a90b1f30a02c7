/*
 * Steps through phases, each with its own collider object, on trigger entries or a delayed call.
 * Advancing is ignored until the first delayed advance has finished waiting.
 */
using System.Collections;
using UnityEngine;

public class ThiefTree : MonoBehaviour
{
    public GameObject[] phaseColliders;
    public Animator anim;
    public Transform leftBranch;
    public Transform rightBranch;

    /// <summary>
    /// -1 means no phase is active; the first advance enables phaseColliders[0] without firing the
    /// advance animation.
    /// </summary>
    private int state = -1;
    private bool canAdvance;

    [System.NonSerialized] public Hat hat;

    public void AdvanceState()
    {
        if (!canAdvance) return;
        if (state >= 0)
            anim.SetTrigger("advance");
        if (state >= 0 && state < phaseColliders.Length)
        {
            phaseColliders[state].SetActive(false);
        }
        // Past the last phase, state keeps rising but no collider changes; only the animation
        // trigger still fires.
        state++;
        if (state >= 0 && state < phaseColliders.Length)
        {
            phaseColliders[state].SetActive(true);
        }
    }

    public void AdvanceStateDelay(float time)
    {
        StartCoroutine(AdvanceDelayed(time));
    }

    private IEnumerator AdvanceDelayed(float time)
    {
        yield return new WaitForSeconds(time);
        canAdvance = true;
        AdvanceState();
    }

    private void OnTriggerEnter(Collider other)
    {
        AdvanceState();
    }

    /// <summary>
    /// hat is set by HatThief when it steals one, so this must come after a theft.
    /// </summary>
    public void BreakHat()
    {
        hat.Break(leftBranch, rightBranch);
    }
}
